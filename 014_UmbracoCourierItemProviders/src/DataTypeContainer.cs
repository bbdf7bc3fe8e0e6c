/*
 * Container item for data types; it adds nothing to Container.
 */
namespace Umbraco.Courier.ItemProviders
{
    public class DataTypeContainer : Container
    {
         
    }
}
