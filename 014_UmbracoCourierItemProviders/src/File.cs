using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    /// <summary>
    /// FileHash is the checksum taken when the file was packed.
    /// </summary>
    public class File : Item
    {
        public string FilePath { get; set; }
        /// <summary>
        /// Holds the original checksum of the file
        /// </summary>
        public string FileHash { get; set; }
        
    }
}
