using Umbraco.Courier.Core.Helpers;


namespace Umbraco.Courier.Core.ProviderModel {
    /// <summary>
    /// Provider model for file system interactions in Courier, contrary to diff containers to be deserialized, this uses the IO providers
    /// </summary>
    public interface IItemFileSystemProvider {

        /// <summary>
        /// Updates the root path to the current ProcessManager's root
        /// </summary>
        /// <param name="rootAbsolutePath"></param>
        void SetRootAbsolutePath(string rootAbsolutePath);

        /// <summary>
        /// gets the physical path for a manifest key
        /// </summary>
        /// <param name="revisionAlias"></param>
        /// <returns></returns>
        string GetRevisionFolderAbsolutePath(string revisionAlias);

        /// <summary>
        /// Gets the physical path for the umbraco root
        /// </summary>
        /// <returns></returns>
        string GetUmbracoAbsolutePath();

        /// <summary>
        /// Gets the physical path for the courier root
        /// </summary>
        /// <returns></returns>
        string GetCourierAbsolutePath();

        /// <summary>
        /// Helper method for mapping a path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        string MapPath(string path);

        /// <summary>
        /// Gets the path for a resource file
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="revisionAlias"></param>
        /// <returns></returns>
        string ResourceFilePath(Resource resource, string revisionAlias);

        /// <summary>
        /// Gets the path for an items communication xml file
        /// </summary>
        /// <param name="item"></param>
        /// <param name="providerDirectory"></param>
        /// <param name="revisionAlias"></param>
        /// <returns></returns>
        string ItemFilePath(Item item, string providerDirectory, string revisionAlias);

        /// <summary>
        /// Saves a file to the file system
        /// </summary>
        /// <param name="path"></param>
        /// <param name="contents"></param>
        void SaveFile(string path, byte[] contents);
    }
}
