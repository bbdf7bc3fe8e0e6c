using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Umbraco.Core.IO;
using Formatting = Newtonsoft.Json.Formatting;
using Umbraco.Core.Scoping;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Extensions;

namespace Umbraco.Forms.Core.Data.Storage
{
    /// <summary>
    /// Keeps each item as an indented JSON file named after its id under the root folder given by
    /// the path and Folder.
    /// </summary>
    public abstract class BaseFileStorage<TInterface, TClass> where TClass : TInterface
    {
        public event EventHandler<BaseStorageEventArgs> SavingFileToDisk;

        public event EventHandler<BaseStorageEventArgs> SavedFileToDisk;

        public event EventHandler<BaseStorageEventArgs> DeletingFileFromDisk;

        public event EventHandler<BaseStorageEventArgs> DeletedFileFromDisk;

        private readonly string _extension = "json";
        private readonly string _path;

        public abstract string Folder { get; }

        /// <summary>
        /// Folder is abstract and is read through RootFolderPath here, during base construction, so
        /// an override must not depend on fields the derived constructor sets.
        /// </summary>
        protected BaseFileStorage(string path)
        {
            _path = path;

            // Create the root folder if it doesn't exist
            if (!Directory.Exists(RootFolderPath()))
            {
                Directory.CreateDirectory(RootFolderPath());
            }
        }

        /// <summary>
        /// Gets a IEnumerable with all TInterface stored in the root folder
        /// </summary>
        public virtual IEnumerable<TInterface> GetAll()
        {
            var items = new List<TInterface>();
            var rootFolder = RootFolderPath();
            // Only files directly in the root folder are read, while Find and DeleteFile also
            // search subfolders.
            var files = Directory.GetFiles(rootFolder, "*." + this._extension);
            foreach (var filePath in files)
            {
                var itemFromFile = JsonConvert.DeserializeObject<TClass>(File.ReadAllText(filePath), FormsJsonSerializerSettings.Default);
                items.Add(itemFromFile);
            }

            return items;
        }

        /// <summary>
        /// Gets a Dictionary with all TInterface stored in the root folder
        /// </summary>
        public virtual IDictionary<string, TInterface> GetAllAsDictionary()
        {
            var items = new Dictionary<string, TInterface>();
            var rootFolder = RootFolderPath();
            var files = Directory.GetFiles(rootFolder, "*." + this._extension);
            foreach (var filePath in files)
            {
                var itemFromFile = JsonConvert.DeserializeObject<TClass>(File.ReadAllText(filePath), FormsJsonSerializerSettings.Default);
                // The dictionary key is the full file path, not the item id.
                items.Add(filePath, itemFromFile);
            }

            return items;
        }

        /// <summary>
        /// Gets the item with the Id of the filename from the root folder
        /// </summary>
        /// <param name="id">Guid of the json file</param>
        public virtual TInterface GetFromFile(Guid id) => GetFromFile(id.ToString());

        /// <summary>
        /// Gets the item with the Id of the filename from the root folder
        /// </summary>
        /// <param name="id">Guid (as string) of the json file</param>
        public virtual TInterface GetFromFile(string id)
        {
            // Find throws FileNotFoundException when no file matches, so the default branch below
            // is reached only if Find is overridden to return null.
            var file = Find(id);
            if (file != null)
            {
                return JsonConvert.DeserializeObject<TClass>(File.ReadAllText(file), FormsJsonSerializerSettings.Default);
            }
            else
            {
                return default(TClass);
            }
        }

        /// <summary>
        /// Saves the item to the root folder
        /// </summary>
        /// <param name="item">Item of a interface type</param>
        /// <param name="id">Guid that will be used as filename</param>
        public virtual void SaveToFile(TInterface item, Guid id, string directory = "") => this.SaveToFile(item, id.ToString(), directory);

        /// <summary>
        /// Saves the item to the root folder
        /// </summary>
        /// <param name="item">Item of a interface type</param>
        /// <param name="id">Guid that will be used as filename</param>
        public virtual void SaveToFile(TInterface item, string id, string directory = "")
        {
            // Directory is relative to the root folder; forward slashes become backslashes, so
            // "a/b" is stored under root\a\b.
            var path = this.GenerateFileName(id, directory);
            this.SaveToSpecificPath(item, id, path);
        }

        /// <summary>
        /// Saves the item to a specific path 
        /// </summary>
        /// <param name="item">Item of a interface type</param>
        /// <param name="id">Guid that will be used as filename</param>
        /// <param name="path">Path to the file</param>
        public virtual void SaveToSpecificPath(TInterface item, string id, string path)
        {
            var json = JsonConvert.SerializeObject(item, Formatting.Indented, FormsJsonSerializerSettings.Default);
            // A path that is already mapped, such as one from GenerateFileName, is mapped again
            // here.
            var reqPath = IOHelper.MapPath(path);
            // Saving handlers receive the serialised JSON and the target path before the file is
            // written; Saved runs only if the write succeeded.
            SavingFileToDisk.Raise(this, new BaseStorageEventArgs(json, reqPath));
            File.WriteAllText(reqPath, json);
            SavedFileToDisk.Raise(this, new BaseStorageEventArgs(json, reqPath));
        }

        /// <summary>
        /// Deletes the file from the disk
        /// </summary>
        /// <param name="id">Guid of the json file</param>
        public virtual void DeleteFile(Guid id) => this.DeleteFile(id.ToString());

        public virtual void DeleteFile(string id)
        {
            var rootFolder = RootFolderPath();
            // Every matching file in any subfolder is deleted, each bracketed by the Deleting and
            // Deleted events; no match deletes nothing and throws nothing.
            var files = Directory.GetFiles(rootFolder, id + "." + this._extension, SearchOption.AllDirectories);
            foreach (var filePath in files)
            {
                DeletingFileFromDisk.Raise(this, new BaseStorageEventArgs(null, filePath));
                File.Delete(filePath);
                DeletedFileFromDisk.Raise(this, new BaseStorageEventArgs(null, filePath));
            }
        }

        /// <summary>
        /// Gets the path to a file on the disk
        /// </summary>
        /// <param name="id">Guid of the json file</param>
        public virtual string Find(string id)
        {
            var rootFolder = RootFolderPath();
            // With copies in several subfolders, the first one GetFiles returns is used.
            var result = Directory.GetFiles(rootFolder, id + "." + this._extension, SearchOption.AllDirectories).FirstOrDefault();
            if (result != null)
            {
                return result;
            }
            else
            {
                throw new FileNotFoundException(string.Format("Could not find file '{0}.{1}' in the folder {2}", id, this._extension, rootFolder));
            }
        }

        /// <summary>
        /// Tries to get the path to a file on the disk
        /// </summary>
        /// <param name="id">Guid of the json file</param>
        /// <param name="resultFilePath">An out string containing the path to the file if found, otherwise an empty string</param>
        /// <returns>A bool indicating whether the file was found</returns>
        public virtual bool TryFind(string id, out string resultFilePath)
        {
            var rootFolder = RootFolderPath();
            var result = Directory.GetFiles(rootFolder, id + "." + this._extension, SearchOption.AllDirectories).FirstOrDefault();
            if (result != null)
            {
                resultFilePath = result;
                return true;
            }
            resultFilePath = string.Empty;
            return false;
        }

        /// <summary>
        /// Generate the path to a file in the root data folder
        /// </summary>
        /// <param name="id">Friendly filename</param>
        /// <param name="directory">Directory to save in</param>
        public virtual string GenerateFileName(string id, string directory = "") => Path.Combine(RootFolderPath(), directory.Replace('/', '\\'), id.ToString() + "." + this._extension);

        /// <summary>
        /// Root folder of this data store
        /// </summary>
        public string RootFolderPath() => IOHelper.MapPath(Path.Combine(this._path, this.Folder));

        #region Events

        /// <summary>
        /// These helpers dispatch through the scope's event queue, while SaveToSpecificPath and
        /// DeleteFile raise the same events directly.
        /// </summary>
        protected void OnSavingFileToDisk(IScope scope, object sender, BaseStorageEventArgs args) => scope.Events.Dispatch(SavingFileToDisk, sender, args, "SavingFileToDisk");

        protected void OnSavedFileToDisk(IScope scope, object sender, BaseStorageEventArgs args) => scope.Events.Dispatch(SavedFileToDisk, sender, args, "SavedFileToDisk");

        protected void OnDeletingFileFromDisk(IScope scope, object sender, BaseStorageEventArgs args) => scope.Events.Dispatch(DeletingFileFromDisk, sender, args, "DeletingFileFromDisk");

        protected void OnDeletedFileFromDisk(IScope scope, object sender, BaseStorageEventArgs args) => scope.Events.Dispatch(DeletedFileFromDisk, sender, args, "DeletedFileFromDisk");

        #endregion
    }
}
