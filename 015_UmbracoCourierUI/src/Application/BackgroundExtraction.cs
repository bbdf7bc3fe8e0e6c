/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace Umbraco.Courier.UI.Application
{
    public class BackgroundExtraction
    {
        public BackgroundExtraction()
        {
        }
    }
}
