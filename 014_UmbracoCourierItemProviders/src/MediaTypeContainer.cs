/*
 * Container item for media types; it adds nothing to Container.
 */
namespace Umbraco.Courier.ItemProviders
{
    public class MediaTypeContainer : Container
    {

    }
}
