/*
 * Sets up the generic provider for MemberGroup items, giving it its provider id and an Index of
 * -100.
 */
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders.ItemProviders
{
    public class MemberGroupItemProvider : GenericItemProvider<MemberGroup>
    {
        public MemberGroupItemProvider()
        {
            this.Id = ProviderIDCollection.memberGroupItemProviderGuid;
            this.Index = -100;
        }
    }
}
