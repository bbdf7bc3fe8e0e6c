/*
 * Container item for document types; it adds nothing to Container.
 */
namespace Umbraco.Courier.ItemProviders
{
    public class DocumentTypeContainer : Container
    {
         
    }
}
