using System;

namespace Umbraco.Forms.Core.Data.Storage
{
    public class BaseStorageEventArgs : EventArgs
    {
        public BaseStorageEventArgs(string json, string path) { Json = json; Path = path; }
        public string Json { get; set; }
        public string Path { get; set; }
    }

    /// <summary>The 1-arity base of the file storages (BaseFileSystemStorage&lt;T&gt;), over the forms storage path.</summary>
    public abstract class BaseFileStorage<T> : BaseFileStorage<T, T>
    {
        protected BaseFileStorage() : base(Umbraco.Forms.Data.Storage.FormsFileSystem.FormsStoragePath) { }

        public string Path { get; set; }

        /// <summary>Nothing to do: the base constructor already creates the folder.</summary>
        public virtual void Initialize() { }
    }
}
