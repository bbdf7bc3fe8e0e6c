/*
 * Specializes the inherited document helper for blueprints by supplying the blueprint node object
 * type id instead of the base value.
 */
using System;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public class BlueprintHelper : DocumentHelper
    {
        public BlueprintHelper(ExecutionContext executionContext) : base(executionContext)
        {
        }

        protected override Guid NodeObjectType { get { return UmbracoNodeObjectTypeIds.Blueprint; } }
    }
}
