/*
 * A dynamic hash-ignore rule that ignores every property when content types are not transferred by
 * unique id, and none when they are; the property argument is never examined.
 */
using System.Reflection;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.ItemProviders
{
    class ContentTypeHashIgnoreCheckerWithoutUniqueIds : IDynamicHashIgnore
    {
        public bool ShouldIgnoreHash(PropertyInfo property)
        {
            if (UmbracoCompatibilityHelper.TransferContentTypesByUniqueIds)
                return false;

            return true;
        }
    }
}
