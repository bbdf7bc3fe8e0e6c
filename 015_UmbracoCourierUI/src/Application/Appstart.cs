/*
 * Touches the item persistence provider collection when this application class is constructed, so
 * the collection gets created then.
 */
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Licensing;

namespace Umbraco.Courier.UI.Application
{
    public class Appstart : umbraco.BusinessLogic.ApplicationBase
    {
        public  Appstart()
        {
            // The singleton is read only to trigger its creation; the returned value is discarded.
            var _ = ItemPersistenceProviderCollection.Instance;
        }
    }
}
