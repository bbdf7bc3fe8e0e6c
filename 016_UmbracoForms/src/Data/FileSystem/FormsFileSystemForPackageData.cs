/*
 * Wraps a given file system unchanged, giving package data its own injectable type.
 */
namespace Umbraco.Forms.Data.FileSystem {
    using Umbraco.Core.IO;

    public class FormsFileSystemForPackageData : FileSystemWrapper {
        public FormsFileSystemForPackageData(IFileSystem wrapped) : base(wrapped) { }
    }
}
