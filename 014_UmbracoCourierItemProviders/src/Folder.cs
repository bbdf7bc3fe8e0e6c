/*
 * Deployable item identifying a folder by its path.
 */
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    public class Folder : Item
    {
        public string FolderPath { get; set; }
    }
}
