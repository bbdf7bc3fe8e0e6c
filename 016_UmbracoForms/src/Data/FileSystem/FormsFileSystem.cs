using Umbraco.Core.IO;
using Umbraco.Web.Composing;

namespace Umbraco.Forms.Data.FileSystem
{
    /// <summary>
    /// Represents the file system for custom forms data.
    /// </summary>
    [FileSystemProvider("forms")]
    public class FormsFileSystem : FileSystemWrapper
    {
        // The file system for custom data.
        public const string FormsStoragePath = "~/App_Data/UmbracoForms/Data/";
        
        static readonly object InstanceLock = new object();

        private static FormsFileSystem _instance;

        public FormsFileSystem(IFileSystem wrapped) : base(wrapped)
        { }

        public bool IsDefaultFileSystem { get; private set; }

        /// <summary>
        /// Gets the File System for Umbraco Forms
        /// </summary>
        public static FormsFileSystem Instance
        {
            get
            {
                lock(InstanceLock)
                {
                    // The first caller resolves and caches the instance under the lock, so later
                    // callers always get the same object and the provider lookup runs only once.
                    if (_instance is null == false) return _instance;

                    var isDefault = false;
                        // The factory runs only when no provider is configured for this type,
                        // which is how isDefault is detected.
                        _instance = Current.FileSystems.GetFileSystemProvider<FormsFileSystem>(() =>
                    {
                        // provide a default physical file system when no other provider is configured
                        isDefault = true;
                        return new PhysicalFileSystem(FormsStoragePath);
                    });
                    // Set after the lookup returns, because the factory runs inside it and only
                    // then is isDefault known.
                    _instance.IsDefaultFileSystem = isDefault;
                }

                return _instance;
            }
        }        
    }
}
