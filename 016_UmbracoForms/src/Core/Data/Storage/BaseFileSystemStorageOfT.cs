using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Umbraco.Core;
using Umbraco.Core.Events;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Core.Data.Storage
{
    /// <summary>
    /// Handles uncached storage (from local disk) of objects
    /// </summary>
    /// <typeparam name="T">Type of object to handle storage for</typeparam>
	public abstract class BaseFileSystemStorage<T> : BaseFileStorage<T>
	{
	  
        /// <summary>
        /// One static lock per closed generic type, so each T has its own; each lock guards only a
        /// single file call, never a whole listing or save.
        /// </summary>
        internal static readonly object FileLock = new object();
        protected virtual FormsFileSystem FileSystem => FormsFileSystem.Instance;

      

        /// <summary>
        /// A folder's own files are always read, and child folders (already root-relative) are
        /// recursed as listed.
        /// </summary>
        private void GetAllInternal(string folder, List<string> files)
		{
			var childFolders = FileSystem.GetDirectories(folder).ToList();
			lock (FileLock)
			{
				files.AddRange(FileSystem.GetFiles(folder, "*.json"));
			}
			foreach (var childFolder in childFolders)
			{
				GetAllInternal(childFolder, files);
			}
		}
        /// <summary>
        /// Gets all items in storage
        /// </summary>
        /// <returns>All items</returns>
        public override IEnumerable<T> GetAll()
        {
            var items = new List<T>();

			var files = new List<string>();
			// An empty folder yields an empty list; a file that fails to deserialize throws and
			// stops the whole listing.
			GetAllInternal(Folder, files);
			foreach (var path in files)
			{
				lock (FileLock)
				{
				    using (var reader = new StreamReader(FileSystem.OpenFile(path)))
				    {
				        string json = reader.ReadToEnd();
				        items.Add(JsonConvert.DeserializeObject<T>(json));
				    }
				}
			}
			return items;
        }

        /// <summary>
        /// Gets all items in storage
        /// </summary>
        /// <returns>All items</returns>
        public override IDictionary<string, T> GetAllAsDictionary()
        {
            var items = new Dictionary<string, T>();
			// Only files directly in Folder are read; the path is the key, so two entries can
			// never clash.
			var files = FileSystem.GetFiles(Folder, "*.json").ToList();
            foreach (var path in files)
            {
                lock (FileLock)
                {
                     using (var reader = new StreamReader(FileSystem.OpenFile(path)))
                     {
                        var json = reader.ReadToEnd();
                        items.Add(path, JsonConvert.DeserializeObject<T>(json));
                     }
                }
            }
            return items;
        }
        /// <summary>
        /// Gets single item by id from storage
        /// </summary>
        /// <param name="id">Id of item to get</param>
        /// <returns>Item with id</returns>
        public override T GetFromFile(System.Guid id)
		{
			return GetFromFile(id.ToString());
		}
		public override T GetFromFile(string id)
		{
			// A missing id gives default(T) (WorkflowStorage skips dangling ids) instead of
			// Find's FileNotFoundException
			string path;
			if (TryFind(id, out path))
			{
				lock (FileLock)
				{
                    using (var reader = new StreamReader(FileSystem.OpenFile(path)))
                    {
                        var json = reader.ReadToEnd();
                        return JsonConvert.DeserializeObject<T>(json);
                    }
                }
			}
			
			return default(T);
		}

        /// <summary>
        /// Deletes item with id from storage
        /// </summary>
        /// <param name="id">Id of item to delete</param>
        public override void DeleteFile(System.Guid id)
		{
			DeleteFile(id.ToString());
		}

		public override void DeleteFile(string id)
		{
			using (var scope = ApplicationContext.Current.ScopeProvider.CreateScope())
			{
				// id is used as a search pattern, so a wildcard in it can match and delete several
				// files; no match does nothing.
				var files = FileSystem.GetFiles(Folder, id + ".json").ToList();
				foreach (var path in files)
				{
					// Deleting and deleted events share the scope, which completes only after
					// every file is removed; an exception leaves it uncompleted.
					OnDeletingFileFromDisk(scope, this, new BaseStorageEventArgs(null, path));

					lock (FileLock)
					{
						FileSystem.DeleteFile(path);
					}
					OnDeletedFileFromDisk(scope, this, new BaseStorageEventArgs(null, path));
				}

				scope.Complete();
			}
		}

		public override string Find(string id)
		{
			var path = FileSystem.GetFiles(Folder, id + ".json").FirstOrDefault();
			if (path != null)
			{
				return path;
			}
			throw new FileNotFoundException(string.Format("Could not find file '{0}.json' in the folder {1}", id, Folder));
		}

        /// <summary>
        /// Saves item to storage
        /// </summary>
        /// <param name="item">Item to save</param>
        /// <param name="id">Id of item to save</param>
        public override void SaveToFile(T item, System.Guid id, string directory = "")
		{
			SaveToFile(item, id.ToString(), directory);
		}

		public override void SaveToFile(T item, string id, string directory = "")
		{
			var path = GenerateFileName(id, directory);
			SaveToSpecificPath(item, id, path);
		}

		public override void SaveToSpecificPath(T item, string id, string path)
		{
			using (var scope = ApplicationContext.Current.ScopeProvider.CreateScope())
			{

				var serializedValue = JsonConvert.SerializeObject(item, Formatting.Indented);
				var fullPath = FileSystem.GetFullPath(path);

				// Handlers get the indented JSON and full path before the write and again after
				// it.
				OnSavingFileToDisk(scope, this, new BaseStorageEventArgs(serializedValue, fullPath));
				using (var stream = CreateStream(serializedValue))
				{
					lock (FileLock)
					{
						// true lets AddFile replace an existing file at this path.
						FileSystem.AddFile(path, stream, true);
					}
				}
				OnSavedFileToDisk(scope, this, new BaseStorageEventArgs(serializedValue, fullPath));

				scope.Complete();
			}
		}

		public override string GenerateFileName(string id, string directory = "")
		{
			// directory is prepended with no separator, so it must end in "/", e.g. "sub/" with id
			// "a" gives Folder/sub/a.json.
			return $"{Folder}/{directory}{id}.json";
		}

		public override bool TryFind(string id, out string resultFilePath)
		{
			var path = FileSystem.GetFiles(Folder, id + ".json").FirstOrDefault();
			if (path != null)
			{
				resultFilePath = path;
				return true;
			}
			// On failure the out value is empty, not null.
			resultFilePath = string.Empty;
			return false;
		}


		private Stream CreateStream(string contents)
		{
			// UTF-8 without a byte order mark.
			byte[] contentsBytes = Encoding.UTF8.GetBytes(contents);
			var memorystream = new MemoryStream(contentsBytes);
			return memorystream;
		}

    }
}
