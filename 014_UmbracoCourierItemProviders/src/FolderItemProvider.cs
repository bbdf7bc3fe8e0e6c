/*
 * Exposes whole directories as transferable items keyed by a relative "~/" path. The parameterless
 * AvailableSystemItems lists the folders named in this provider's configuration as roots, and the
 * overload taking an identifier expands one directory into sub-folder items for this provider and
 * file items for FileItemProvider. HandlePack records a folder's top-level files as resources and
 * each sub-folder as a dependency on another folder item, so nested trees are packed one level per
 * item. HandleExtract only makes sure the target directory exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using System.IO;
using Umbraco.Courier.Core.Serialization;
using Umbraco.Courier.Core.Helpers;
using System.Xml;
using Umbraco.Courier.Core.Enums;
namespace Umbraco.Courier.ItemProviders
{
    public class FolderItemProvider : ItemProvider
    {
        #region Constructors

        public FolderItemProvider()
        {
            Name = "Folders";
            Description = "Handles entire folders of files to sync, takes a relative path to the folder as the Item ID";
            Id = ProviderIDCollection.folderItemProviderGuid;
            ExtractionDirectory = "folders";
            Index = -90;
            ProviderIcon = "icon-folder";
        }

        #endregion

        #region Methods

        public override SystemItem FindSystemItem(string id)
        {
            string Folder = Context.Current.MapPath(id);
            if (Directory.Exists(Folder))
            {
                DirectoryInfo folder = new DirectoryInfo(Folder);
                // HasChildren is always true here, even for an empty directory, unlike the child
                // listing, which checks contents.
                return new SystemItem()
                {
                    Description = id.Trim('~'),
                    HasChildren = true,
                    Icon = "folder.png",
                    ItemId = ExecutionContext.CreateId(id, Id),
                    Name = folder.Name
                };
            }
            return null;
        }

        public override List<SystemItem> AvailableSystemItems(ItemIdentifier itemId)
        {
            var avaible = new List<SystemItem>();
            // A path that does not exist yields an empty list rather than an error.
            string parentDirectory = Context.Current.MapPath(itemId.Id);
            if(Directory.Exists(parentDirectory))
            {
                foreach (string dir in Directory.GetDirectories(parentDirectory))
                {
                    string rootDir = Context.Current.MapPath("~/");
                    // Converts the physical path back to a "~/" path, assuming MapPath("~/") ends
                    // with a separator: with root "C:\site\" (length 8) and dir "C:\site\css\img",
                    // Substring(7) gives "\css\img", then "/css/img", trimmed to "css/img", giving
                    // "~/css/img".
                    string outString = "~/" + dir.Substring(rootDir.Length - 1).Replace('\\','/').Trim('/');
               
                    DirectoryInfo direct = new DirectoryInfo(dir);
                    avaible.Add(
                        new SystemItem()
                        {
                            Description = outString,
                            Icon = "icon-folder",
                            HasChildren = direct.GetDirectories().Count() + direct.GetFiles().Count() > 0,
                            ItemId = ExecutionContext.CreateId(outString,ProviderIDCollection.folderItemProviderGuid),
                            Name = direct.Name
                        });
                }
                // Only files directly inside the folder are listed; their ids use the file
                // provider so each can be picked and packed on its own.
                foreach (string file in Directory.GetFiles(parentDirectory,"*.*",System.IO.SearchOption.TopDirectoryOnly))
                {
                    string rootDir = Context.Current.MapPath("~/");
                    string outString = "~/" + file.Substring(rootDir.Length - 1).Replace('\\', '/').Trim('/');

                    FileInfo fileInfo = new FileInfo(file);
                    avaible.Add(
                        new SystemItem()
                        {
                            Description = outString,
                            Icon = "icon-document",
                            HasChildren = false,
                            ItemId = ExecutionContext.CreateId(outString,ProviderIDCollection.FileItemProviderGuid),
                            Name = fileInfo.Name
                        });
                }
            }

            return avaible;
            
        }
        
        public override List<SystemItem> AvailableSystemItems()
        {
            var avaible = new List<SystemItem>();
            var settings = ExecutionContext.SettingsManager.GetItemProviderConfiguration(this);
            if (settings != null && settings.HasChildNodes)
            {
                
                // Unlike the file provider's listing, configured folders here pass through without
                // any core-assembly filtering.
                foreach (XmlNode file in settings.SelectNodes(".//folder"))
                {
                    string value = file.GetNodeValue();
                  
                    avaible.Add(
                        new SystemItem
                        {
                            Description = value + " folder",
                            HasChildren = true,
                            Icon = "icon-folder",
                            ItemId = ExecutionContext.CreateId(value, Id),
                            Name = value
                        });
                }
            }

            return avaible;
        }

        [Obsolete("Use the HandleDeserialize method with a stream instead")]
        public override Item HandleDeserialize(ItemIdentifier id, byte[] item)
        {
            return Serializer.Deserialize<Folder>(item);
        }

        public override Item HandleDeserialize(ItemIdentifier id, Stream stream)
        {
            return Serializer.Deserialize<Folder>(stream);
        }

        public override Item HandleExtract(Item item)
        {
            var folder = (Folder)item;
            string outputDirectory = Context.Current.MapPath(folder.FolderPath);
            
            //If we didn't find the folder, we need to create it
            if (!Directory.Exists(outputDirectory))
            {
                // CreateDirectory also creates any missing parent directories, so deep paths
                // extract in one call.
                Directory.CreateDirectory(outputDirectory);
            }

            // Only the directory is created here; the folder's files arrive through its resources
            // and sub-folders through their own items.
            return folder;
        }
        
        public override Item HandlePack(ItemIdentifier id)
        {
            string parentDirectory = Context.Current.MapPath(id.Id);
            var folder = new Folder();
            folder.FolderPath = id.Id;
   
            folder.ItemId = id;
            // DirectoryInfo does not need the path to exist, so the name is taken before the
            // existence check.
            folder.Name = new DirectoryInfo(parentDirectory).Name; //Last child

            // When the directory is missing the folder is still returned, with no resources or
            // dependencies, whereas the file provider returns null.
            if (Directory.Exists(parentDirectory))
            {
                //Handle files
                foreach (string file in Directory.GetFiles(parentDirectory))
                {
                    FileInfo f = new FileInfo(file);
                    // Entries whose names start with "." and core assemblies are left out of the
                    // package.
                    if (f.Name.StartsWith(".") || IO.IsCoreAssembly(f.Name)) continue; //ignore hidden files and system files

                    string relativeFilePath = IO.MakeRelative(file);

                    folder.Resources.Add(relativeFilePath);
                }

                //Handle Child Folders
                foreach (string directory in Directory.GetDirectories(parentDirectory))
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                    if (directoryInfo.Name.StartsWith(".")) continue; //ignore folders which are hidden

                    string relativePath = IO.MakeRelative(directory);
                    var dependency = new Dependency();
                    ItemIdentifier depID = ExecutionContext.CreateId(relativePath, ProviderIDCollection.folderItemProviderGuid);
                    dependency.ItemId = depID;
                    folder.Dependencies.Add(dependency);
                }
            }

            return folder;
        }

        #endregion
    }
}
