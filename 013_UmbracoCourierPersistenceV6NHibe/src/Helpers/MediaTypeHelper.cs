/*
 * Supplies the media-type node object type id to the shared content-type composition base class,
 * and exposes that base's All query for a caller-supplied NHibernate session.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using File = System.IO.File;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public class MediatypeHelper : ContentTypeCompositionHelper<MediaType>
    {
        public MediatypeHelper(ExecutionContext executionContext): base(executionContext)
        { }

        protected override Guid UmbracoNodeObjectType
        {
            get { return UmbracoNodeObjectTypeIds.MediaType; }
        }

        /// <summary>
        /// Results come straight from the base All query, with no extra filtering here.
        /// </summary>
        public IList<CmsContentType> GetAllMediaTypes(ISession session)
        {
            return All(session);
        }
    }
}
