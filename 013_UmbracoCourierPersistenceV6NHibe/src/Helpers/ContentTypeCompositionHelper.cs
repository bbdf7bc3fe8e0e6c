/*
 * Abstract base that narrows ContentTypeHelperBase to composition content types, adding no members
 * of its own.
 */
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public abstract class ContentTypeCompositionHelper<T> : ContentTypeHelperBase<T> where T : ContentTypeCompositionBase
    {
        protected ContentTypeCompositionHelper(ExecutionContext executionContext) : base(executionContext)
        {
        }
    }
}
