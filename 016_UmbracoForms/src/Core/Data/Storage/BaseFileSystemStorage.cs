/*
 * Stores each object as an indented JSON file named after its id, under the base class's Folder in
 * an Umbraco IFileSystem. Reads deserialize with the shared Forms serializer settings; GetAll and
 * GetAllAsDictionary log a warning and skip any file that yields null. Saves and deletes run
 * inside a scope from the scope provider. They raise the base class's before and after events
 * around the disk operation and complete the scope only if nothing throws. Most file opens,
 * writes, deletes and the JSON listings in GetAllInternal are serialized by one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Umbraco.Core.IO;
using Umbraco.Core.Scoping;
using Umbraco.Core.Logging;
using System.Text;

namespace Umbraco.Forms.Core.Data.Storage
{
    internal abstract class BaseFileSystemStorage<TInterface, TClass> : BaseFileStorage<TInterface, TClass>
        where TClass : TInterface
    {
        /// <summary>
        /// Being a static field of a generic class, there is one lock per closed TInterface/TClass
        /// pair, not one shared by all storages.
        /// </summary>
        internal static readonly object FileLock = new object();

        private readonly IScopeProvider _scopeProvider;
        private readonly ILogger _logger;

        /// <summary>
        /// The base constructor receives the URL the file system reports for its root, using an
        /// empty relative path.
        /// </summary>
        protected BaseFileSystemStorage(IFileSystem fileSystemWrapper, IScopeProvider scopeProvider, ILogger logger) 
            : base(fileSystemWrapper.GetUrl(string.Empty))
        {
            _scopeProvider = scopeProvider;
            _logger = logger;

            FileSystem = fileSystemWrapper;
        }

        protected virtual IFileSystem FileSystem { get; }

        /// <summary>
        /// Walks folders depth-first: a folder's own JSON files, then each subfolder (GetDirectories
        /// results are already relative to the file system root).
        /// </summary>
        private void GetAllInternal(string folder, List<string> files)
        {
            var subFolders = FileSystem.GetDirectories(folder).ToList();

            // Subfolders are listed before taking the lock and recursion happens after releasing
            // it, so the lock covers only one file listing per folder.
            lock (FileLock)
            {
                files.AddRange(FileSystem.GetFiles(folder, "*.json"));
            }

            foreach (var subFolder in subFolders)
            {
                GetAllInternal(subFolder, files);
            }
        }

        public override IEnumerable<TInterface> GetAll()
        {
            var collection = new List<TInterface>();
            var files = new List<string>();
            // Recursion starts at Folder, so JSON files in nested folders are included;
            // GetAllAsDictionary, by contrast, lists only Folder itself.
            GetAllInternal(Folder, files);

            foreach (var file in files)
            {
                lock (FileLock)
                {
                    using (var reader = new StreamReader(FileSystem.OpenFile(file)))
                    {
                        var content = reader.ReadToEnd();
                        var item = JsonConvert.DeserializeObject<TClass>(content, FormsJsonSerializerSettings.Default);

                        // DeserializeObject returns null for an empty file or the literal null.
                        if (item == null)
                        {
                            _logger.Warn<BaseFileSystemStorage<TInterface, TClass>>(
                                "Could not deserialize the provided file contents as a type of {type}. File name: {fileName}",
                                typeof(TClass).Name,
                                file);
                            continue;
                        }

                        collection.Add(item);
                    }
                }
            }

            return collection;
        }

        public override IDictionary<string, TInterface> GetAllAsDictionary()
        {
            var collection = new Dictionary<string, TInterface>();
            var files = FileSystem.GetFiles(Folder, "*.json").ToList();

            foreach (var file in files)
            {
                lock (FileLock)
                {
                    using (var reader = new StreamReader(FileSystem.OpenFile(file)))
                    {
                        var content = reader.ReadToEnd();
                        var item = JsonConvert.DeserializeObject<TClass>(content, FormsJsonSerializerSettings.Default);

                        if (item == null)
                        {
                            _logger.Warn<BaseFileSystemStorage<TInterface, TClass>>(
                                "Could not deserialize the provided file contents as a type of {type}. File name: {fileName}",
                                typeof(TClass).Name,
                                file);
                            continue;
                        }

                        // Keys are the paths as returned by GetFiles; one listing has distinct
                        // paths, so Add does not hit a duplicate key.
                        collection.Add(file, item);
                    }
                }
            }

            return collection;
        }

        public override TInterface GetFromFile(Guid id)
        {
            return GetFromFile(id.ToString());
        }

        public override TInterface GetFromFile(string id)
        {
            // Find logs at Info level when no file matches; the caller then gets default(TClass),
            // which is null for reference types.
            var file = Find(id);
            if (file != null)
            {
                lock (FileLock)
                {
                    using (var reader = new StreamReader(FileSystem.OpenFile(file)))
                    {
                        var content = reader.ReadToEnd();
                        // Unlike GetAll, a null deserialization result is returned to the caller
                        // as is.
                        return JsonConvert.DeserializeObject<TClass>(content, FormsJsonSerializerSettings.Default);
                    }
                }
            }
            return default(TClass);
        }

        public override void DeleteFile(Guid id)
        {
            DeleteFile(id.ToString());
        }

        public override void DeleteFile(string id)
        {
            using IScope scope = _scopeProvider.CreateScope();

            // The listing is limited to Folder itself; each match gets its own deleting/deleted
            // event pair within the same scope.
            var filesToDelete = FileSystem.GetFiles(Folder, id + ".json").ToList();
            foreach (var fileToDelete in filesToDelete)
            {
                OnDeletingFileFromDisk(scope, this, new BaseStorageEventArgs(null, fileToDelete));

                lock (FileLock)
                {
                    FileSystem.DeleteFile(fileToDelete);
                }

                OnDeletedFileFromDisk(scope, this, new BaseStorageEventArgs(null, fileToDelete));
            }

            scope.Complete();
        }

        public override string Find(string id)
        {
            var file = FileSystem.GetFiles(Folder, id + ".json").FirstOrDefault();
            if (file == null)
            {
                _logger.Info<BaseFileSystemStorage<TInterface, TClass>>("Could not find file '{id}.json' in the folder {Folder}", id, Folder);
            }
            return file;
        }

        public override void SaveToFile(TInterface item, Guid id, string directory = "")
        {
            SaveToFile(item, id.ToString(), directory);
        }

        public override void SaveToFile(TInterface item, string id, string directory = "")
        {
            var fileName = GenerateFileName(id, directory);

            SaveToSpecificPath(item, id, fileName);
        }

        public override void SaveToSpecificPath(TInterface item, string id, string path)
        {
            using IScope scope = _scopeProvider.CreateScope();
            var settings = FormsJsonSerializerSettings.Default;
            var contents = JsonConvert.SerializeObject(item, Formatting.Indented, settings);
            // Events receive the full path, while AddFile below is given the relative path.
            var fullPath = FileSystem.GetFullPath(path);

            OnSavingFileToDisk(scope, this, new BaseStorageEventArgs(contents, fullPath));

            using (var stream = CreateStream(contents))
            {
                lock (FileLock)
                {
                    // The true argument overwrites any existing file at the path.
                    FileSystem.AddFile(path, stream, true);
                }
            }

            OnSavedFileToDisk(scope, this, new BaseStorageEventArgs(contents, fullPath));

            scope.Complete();
        }

        public override string GenerateFileName(string id, string directory = "")
        {
            // No separator is added after directory, so it must end with "/" to act as a
            // subfolder: with Folder "data", directory "sub/" and id "x" the result is
            // "data/sub/x.json", and with directory "" it is "data/x.json".
            return Folder + "/" + directory + id + ".json";
        }

        /// <inheritdoc />
        public override bool TryFind(string id, out string resultFilePath)
        {
            // Same search as Find, but without logging; on failure the out value is an empty
            // string rather than null.
            var filePath = FileSystem.GetFiles(Folder, id + ".json").FirstOrDefault();
            if (filePath != null)
            {
                resultFilePath = filePath;
                return true;
            }

            resultFilePath = string.Empty;
            return false;
        }

        private Stream CreateStream(string contents)
        {
            // Encoding.UTF8.GetBytes writes no byte order mark.
            var bytes = Encoding.UTF8.GetBytes(contents);
            var stream = new MemoryStream(bytes);
            return stream;
        }
    }
}
