/*
 * A serializable holder for a file's bytes, path and name. The obsolete Match compares FileContent
 * with the current bytes of the mapped file on disk through Serializer.Match.
 */
using System;
using System.IO;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Serialization;

namespace Umbraco.Courier.Core
{
    [Serializable]
    public class ResourceItem
    {       
        public byte[] FileContent { get; set; }

        [Obsolete("This is not used and should not be used, it will be removed in future versions")]
        public string FileContentAsBase64 { get; set; }

        public string FilePath { get; set; }
	
        public string Name { get; set; }
	
        public bool Virtual { get; set; }

        [Obsolete("This is not used and should not be used, it will be removed in future versions")]
        public ItemMatch Match()
        {

            // Substring cuts off as many leading characters as the resources folder name has. It
            // throws ArgumentOutOfRangeException when FilePath is shorter than that name.
            var fileLocation = Context.Current.MapPath(FilePath.Substring(Settings.ResourcesFolderName.Length));

            byte[] originalContent = null;
            
            // If no file exists at that location, originalContent stays null and is passed to
            // Match as null.
            if (File.Exists(fileLocation))
            {
                originalContent = File.ReadAllBytes(fileLocation);
            }
            return Serializer.Match(FileContent, originalContent);
        }
    }
}
