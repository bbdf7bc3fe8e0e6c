/*
 * Exposes single files as transferable items whose key is their relative path. FindSystemItem and
 * HandlePack both resolve the key through Context.Current.MapPath and return null when no file
 * exists there. The parameterless AvailableSystemItems builds the top-level picker from this
 * provider's configuration node: `folder` entries become items owned by the folder provider and
 * `file` entries items of this provider, with core assemblies skipped unless ignoreSystemDlls says
 * "false". Stored data is turned back into File items by the serializer, while compare reports
 * nothing and extract hands the item back as received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using System.IO;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Serialization;
using System.Xml;
using Umbraco.Courier.Core.Enums;
namespace Umbraco.Courier.ItemProviders
{
    public class FileItemProvider : ItemProvider
    {
        #region Constructors

        public FileItemProvider()
        {
            Name = "Files";
            Description = "Handles static files from umbraco, needs a relative path as a item key";
            // This Id also tags the file items that FolderItemProvider lists when expanding a
            // directory, so those selections are packed here.
            Id = ProviderIDCollection.FileItemProviderGuid;
            ExtractionDirectory = "files";
            Index = -80;
            ProviderIcon = "icon-document";
        }

        #endregion

        #region Methods

        public override SystemItem FindSystemItem(string id)
        {
			string targetFile = Context.Current.MapPath(id);
            if (System.IO.File.Exists(targetFile))
            {
                FileInfo file = new FileInfo(targetFile);
                return new SystemItem()
                {
                    Description = id.Trim('~'),
                    HasChildren = false,
                    Icon = "file.gif",
                    ItemId = ExecutionContext.CreateId(id, Id),
                    Name = file.Name
                };
            }
            return null;
        }

        public override List<SystemItem> AvailableSystemItems(ItemIdentifier itemId)
        {
            // A file never has children, so expanding one always yields an empty list.
            return new List<SystemItem>();
        }

        public override List<SystemItem> AvailableSystemItems()
        {
            var avaible = new List<SystemItem>();

            XmlNode providerSettings = Context.Current.Settings.GetItemProviderConfiguration(this);

            // Filtering stays on unless the ignoreSystemDlls node exists and its value is "false"
            // in any casing; a missing node or any other value keeps core assemblies hidden.
            bool ignoreSystem = true;
            if (providerSettings != null && providerSettings.HasChildNodes)
            {
                if (providerSettings.SelectSingleNode("ignoreSystemDlls") != null)
                {
                    if (providerSettings.SelectSingleNode("ignoreSystemDlls").GetNodeValue().ToLower() == "false")
                        ignoreSystem = false;
                }

                // Configured folders are given the folder provider's id, so expanding or packing
                // them is routed to FolderItemProvider rather than to this class.
                foreach (XmlNode file in providerSettings.SelectNodes(".//folder"))
                {
                    string value = file.GetNodeValue();
                    // The core-assembly test runs on the configured value itself, so it applies to
                    // folder entries as well as file entries.
                    if (ignoreSystem && IO.IsCoreAssembly(value))
                        continue;
                    avaible.Add(
                        new SystemItem
                            {
                                Description = value,
                                HasChildren = true,
                                Icon = "icon-folder",
                                ItemId = ExecutionContext.CreateId(value, ProviderIDCollection.folderItemProviderGuid),
                                Name = value
                            });
                }

                foreach (XmlNode file in providerSettings.SelectNodes(".//file"))
                {
                    string value = file.GetNodeValue();
                    if (ignoreSystem && IO.IsCoreAssembly(value))
                        continue;

                    avaible.Add(
                        new SystemItem
                        {
                            Description = value + " file",
                            HasChildren = false,
                            Icon = "icon-document",
                            ItemId = ExecutionContext.CreateId(value, Id),
                            Name = value
                        });
                }
            }

            // With no configuration node, or one without children, the list comes back empty.
            return avaible;
        }

        public override ItemConflictCollection HandleCompare(Item item)
        {
            // The collection is always empty, so files never report conflicts.
            return new ItemConflictCollection();
        }

        [Obsolete("Use the HandleDeserialize method with a stream instead")]
        public override Item HandleDeserialize(ItemIdentifier id, byte[] item)
        {
            return Serializer.Deserialize<File>(item);
        }

        public override Item HandleDeserialize(ItemIdentifier id, Stream stream)
        {
            return Serializer.Deserialize<File>(stream);
        }

        public override Item HandleExtract(Item item)
        {
            // The cast throws if the item is not a File.
            var file = (File)item;
            string outputFile = Context.Current.MapPath(file.FilePath);
            string outputDirectory = Path.GetDirectoryName(outputFile);
            
            return file;
        }
        
        public override Item HandlePack(ItemIdentifier id)
        {
            // The item path, name and single resource are all the identifier's Id, so a packed
            // file is described entirely by its relative path plus checksum.
            var file = new File();
            file.ItemId = id;

            file.FilePath = id.Id;
			// The hash starts empty but is overwritten before any return of the item, so a packed
			// File always carries a checksum.
			file.FileHash = "";
			
			string targetFile = Context.Current.MapPath(id.Id);

            if (System.IO.File.Exists(targetFile))
            {
				file.FileHash = IO.CheckSum(targetFile, false);
				file.Name = id.Id;
                // Listing the relative path as a resource is how the file's contents are attached
                // to the package alongside the item.
                file.Resources.Add(id.Id);
				return file;
			}
			// A missing file yields null instead of an empty item.
			return null;	
        }

        #endregion
    }
}
