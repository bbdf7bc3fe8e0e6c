using System;
using Umbraco.Courier.Core.Helpers;

using System.IO;
using System.Linq;

using System.Web.Hosting;

namespace Umbraco.Courier.Core.ProviderModel {
    /// <summary>
    /// Provider for container and item files
    /// </summary>
    public class ItemFileSystemProvider : IItemFileSystemProvider {

        public string RootPath { get; set; }
        public string CourierRootPath { get; set; }
        public string UmbracoRootPath { get; set; }
                
        /// <summary>
        /// Default constructor to wrap the file system
        /// Default rootpath is set to application root
        /// </summary>
        public ItemFileSystemProvider(bool loadFromSettings)
            : base() {
            //init root path as the app root
            RootPath = HostingEnvironment.ApplicationPhysicalPath;

            // When settings are not loaded, both root paths stay null until they are assigned.
            if (loadFromSettings) {
                //set paths from settings
                CourierRootPath = Settings.rootPath;
                UmbracoRootPath = Settings.umbracoPath;
            }
        }

        private object spinLock = new object();


        /// <summary>
        /// Rewrites the path based on root path on the file system
        /// </summary>
        /// <param name="revisionAlias"></param>
        /// <returns></returns>
        public string GetRevisionFolderAbsolutePath(string revisionAlias) {
            var path = revisionAlias;
            // An alias with no slash is treated as a name under the revisions folder; one with
            // either slash is used as a path as it stands.
            if (!revisionAlias.Contains('/') && !revisionAlias.Contains('\\')) {
                path = Path.Combine(MapPath(Settings.revisionsPath), revisionAlias);
            }
            //We want to ensure the tree of a manifest, so let's create the necessary folders.
            EnsureRevisionFolders(path);
            return path;
        }


        /// <summary>
        /// Method to locate the absolute path for the Umbraco application
        /// </summary>
        /// <returns></returns>
        public string GetUmbracoAbsolutePath() {
            return MapPath(UmbracoRootPath);
        }

        /// <summary>
        /// Method to locate the absolute path for the Courier package store
        /// </summary>
        /// <returns></returns>
        public string GetCourierAbsolutePath() {
            return MapPath(CourierRootPath);
        }
        
        /// <summary>
        /// Maps a given virtual path to an absolute path on the file system
        /// </summary>
        /// <param name="path">Relative path (from the application root)</param>
        /// <returns></returns>
        public string MapPath(string path) {
            // Mapping is resolved against RootPath, so a SetRootAbsolutePath call changes every
            // path produced afterwards.
            return Umbraco.Courier.Core.Helpers.IO.MapPath(path, false, RootPath);
        }


        /// <summary>
        /// Gets the path for a resource
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="revisionAlias"></param>
        /// <returns></returns>
        public string ResourceFilePath(Resource resource, string revisionAlias) {
            //Gets the path of the revisions resource folder.
            string resourcesPath = Path.Combine(GetRevisionFolderAbsolutePath(revisionAlias), Settings.ResourcesFolderName);
            //The temporary storage path may contain both normal / and server \ slashes.
            //All slashes are normalized and leading slashes are stripped so the path stays below the resources folder.
            string artifactPath = resourcesPath + IO.DirSepChar + resource.TemporaryStoragePath.Replace("//", "/").Replace('/', '\\').TrimStart('\\');
            //The resolved path must not leave the resources folder (e.g. through ".." segments).
            string resourcesRoot = Path.GetFullPath(resourcesPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments before the check, and the trailing separator on
            // the root stops a sibling folder like "resources2" from passing the prefix test.
            if (!Path.GetFullPath(artifactPath).StartsWith(resourcesRoot, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The resource storage path points outside the resources folder: " + resource.TemporaryStoragePath);
            return artifactPath;
        }

        /// <summary>
        /// Gets the path for a items xml file
        /// </summary>
        /// <param name="item"></param>
        /// <param name="providerDirectory"></param>
        /// <param name="revisionAlias"></param>
        /// <returns></returns>
        public string ItemFilePath(Item item, string providerDirectory, string revisionAlias) {
            string revisionFolderPath = GetRevisionFolderAbsolutePath(revisionAlias);
            string artifactPath = Path.Combine(revisionFolderPath, providerDirectory);
            // The item's file name is sanitized, but the provider directory is combined as passed
            // in.
            string fileName = IO.SanitizeFileName(item.CourierFileName);

            // For a sanitized name "page" and an extension setting "xml", the result is
            // "<revision>\<providerDirectory>\page.xml".
            return Path.Combine(artifactPath, fileName + "." + Settings.fileExt);
        }

        /// <summary>
        /// Saves a file to the system
        /// </summary>
        /// <param name="path"></param>
        /// <param name="contents"></param>
        public void SaveFile(string path, byte[] contents) {
            // All callers share one lock, so saves never overlap within this instance, even for
            // unrelated files.
            lock (spinLock) {
                string absPath = "", dirPath = "";
                try {
                    // The folder is created from the path that is written, not from a
                    // second mapping of it.
                    absPath = path;
                    dirPath = new FileInfo(absPath).Directory.FullName;
                    CreateFolder(dirPath.TrimEnd('\\'));
                    // Null and zero-length contents both produce an empty file, so the file still
                    // exists after the save.
                    if (contents == null || contents.Length == 0)//create an empty file if contents are empty/null
                        File.Create(path).Close();
                    else
                        File.WriteAllBytes(path, contents);
                } catch (Exception ex) {
                    // Any failure is logged and thrown on, so callers know the file was not written.
                    Umbraco.Courier.Core.Helpers.Logging._Error("Tried saving " + path + " to: " + Environment.NewLine + absPath + Environment.NewLine + "Folder: " + dirPath + Environment.NewLine + ex.ToString());
                    throw;
                }
            }
        }

        #region rootpath helper functions
        /// <summary>
        /// The revision folder is created first, then its three fixed subfolders.
        /// </summary>
        private static void EnsureRevisionFolders(string path) {
            CreateFolder(path);
            CreateFolder(Path.Combine(path, Settings.RevisionFolderName));
            CreateFolder(Path.Combine(path, Settings.ResourcesFolderName));
            CreateFolder(Path.Combine(path, Settings.SettingsFolderName));
        }

        /// <summary>
        /// Exists is checked before CreateDirectory, so folders that are already there are left as
        /// they are.
        /// </summary>
        private static void CreateFolder(string path) {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        #endregion

        /// <summary>
        /// Updates the root path to the current Umbraco install (for use with the process manager in PackageTransort
        /// </summary>
        /// <param name="rootAbsolutePath"></param>
        public void SetRootAbsolutePath(string rootAbsolutePath) {
            RootPath = rootAbsolutePath;
        }
    }
}
