// Stand-in for the CMS host (v7 era): the file systems (provider manager, physical file system, wrapper, media).
// Not the host itself; only the members the parts call, doing the plain work.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Umbraco.Core.IO
{
    public interface IFileSystem
    {
        IEnumerable<string> GetDirectories(string path);
        IEnumerable<string> GetFiles(string path);
        IEnumerable<string> GetFiles(string path, string filter);
        Stream OpenFile(string path);
        void AddFile(string path, Stream stream);
        void AddFile(string path, Stream stream, bool overrideIfExists);
        void DeleteFile(string path);
        void DeleteDirectory(string path);
        void DeleteDirectory(string path, bool recursive);
        bool FileExists(string path);
        bool DirectoryExists(string path);
        string GetFullPath(string path);
        string GetRelativePath(string fullPathOrUrl);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FileSystemProviderAttribute : Attribute
    {
        public FileSystemProviderAttribute(string alias) { Alias = alias; }
        public string Alias { get; private set; }
    }

    /// <summary>Files under a root folder (a ~/ path mapped to the site, or an absolute path); paths are relative
    /// to the root with '/' (absolute paths under the root are accepted).</summary>
    public class PhysicalFileSystem : IFileSystem
    {
        private readonly string _root;

        public PhysicalFileSystem(string virtualRoot)
        {
            _root = Path.GetFullPath(Path.IsPathRooted(virtualRoot) && !virtualRoot.StartsWith("/") ? virtualRoot : IOHelper.MapPath(virtualRoot));
        }

        /// <summary>
        /// Paths are not held to the root in this stub: an existing rooted path elsewhere, or one
        /// climbing out with '..', resolves as it is. Umbraco's PhysicalFileSystem throws a
        /// FileSecurityException for a path outside its root.
        /// </summary>
        public string GetFullPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return _root;
            path = path.Replace('\\', '/');
            var asIs = path.StartsWith(_root.Replace('\\', '/')) || (Path.IsPathRooted(path) && (File.Exists(path) || Directory.Exists(path)));
            return Path.GetFullPath(asIs ? path : Path.Combine(_root, path.TrimStart('/')));
        }

        /// <summary>
        /// A site URL such as /media/a.jpg keeps its leading folder here and maps under the root as
        /// media/a.jpg. Umbraco's PhysicalFileSystem strips its root URL first.
        /// </summary>
        public string GetRelativePath(string fullPathOrUrl)
        {
            var full = GetFullPath(fullPathOrUrl);
            return full.Length > _root.Length ? full.Substring(_root.Length).TrimStart(Path.DirectorySeparatorChar, '/').Replace('\\', '/') : "";
        }

        public IEnumerable<string> GetDirectories(string path)
        {
            var full = GetFullPath(path);
            return Directory.Exists(full) ? Directory.GetDirectories(full).Select(GetRelativePath).ToList() : new List<string>();
        }

        public IEnumerable<string> GetFiles(string path) { return GetFiles(path, "*"); }

        public IEnumerable<string> GetFiles(string path, string filter)
        {
            var full = GetFullPath(path);
            return Directory.Exists(full) ? Directory.GetFiles(full, string.IsNullOrEmpty(filter) ? "*" : filter).Select(GetRelativePath).ToList() : new List<string>();
        }

        public Stream OpenFile(string path) { return File.OpenRead(GetFullPath(path)); }

        public void AddFile(string path, Stream stream) { AddFile(path, stream, true); }

        public void AddFile(string path, Stream stream, bool overrideIfExists)
        {
            var full = GetFullPath(path);
            if (File.Exists(full) && !overrideIfExists) throw new InvalidOperationException("A file at path '" + path + "' already exists");
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            if (stream.CanSeek) stream.Seek(0, SeekOrigin.Begin);
            using (var file = File.Create(full)) stream.CopyTo(file);
        }

        public void DeleteFile(string path)
        {
            var full = GetFullPath(path);
            if (File.Exists(full)) File.Delete(full);
        }

        public void DeleteDirectory(string path) { DeleteDirectory(path, false); }

        public void DeleteDirectory(string path, bool recursive)
        {
            var full = GetFullPath(path);
            if (Directory.Exists(full)) Directory.Delete(full, recursive);
        }

        public bool FileExists(string path) { return File.Exists(GetFullPath(path)); }
        public bool DirectoryExists(string path) { return Directory.Exists(GetFullPath(path)); }
    }

    /// <summary>Base of the typed file systems: forwards to the wrapped one.</summary>
    public abstract class FileSystemWrapper : IFileSystem
    {
        protected FileSystemWrapper(IFileSystem wrapped) { Wrapped = wrapped; }
        public IFileSystem Wrapped { get; private set; }

        public IEnumerable<string> GetDirectories(string path) { return Wrapped.GetDirectories(path); }
        public IEnumerable<string> GetFiles(string path) { return Wrapped.GetFiles(path); }
        public IEnumerable<string> GetFiles(string path, string filter) { return Wrapped.GetFiles(path, filter); }
        public Stream OpenFile(string path) { return Wrapped.OpenFile(path); }
        public void AddFile(string path, Stream stream) { Wrapped.AddFile(path, stream); }
        public void AddFile(string path, Stream stream, bool overrideIfExists) { Wrapped.AddFile(path, stream, overrideIfExists); }
        public void DeleteFile(string path) { Wrapped.DeleteFile(path); }
        public void DeleteDirectory(string path) { Wrapped.DeleteDirectory(path); }
        public void DeleteDirectory(string path, bool recursive) { Wrapped.DeleteDirectory(path, recursive); }
        public bool FileExists(string path) { return Wrapped.FileExists(path); }
        public bool DirectoryExists(string path) { return Wrapped.DirectoryExists(path); }
        public string GetFullPath(string path) { return Wrapped.GetFullPath(path); }
        public string GetRelativePath(string fullPathOrUrl) { return Wrapped.GetRelativePath(fullPathOrUrl); }
    }

    [FileSystemProvider("media")]
    public class MediaFileSystem : FileSystemWrapper
    {
        public MediaFileSystem(IFileSystem wrapped) : base(wrapped) { }

        public string GetFileName(string path) { return Path.GetFileName(path); }
    }

    /// <summary>Typed file systems by alias: "media" is ~/media; other aliases use the caller's fallback (no
    /// FileSystemProviders.config entries are read by this stand-in).</summary>
    public class FileSystemProviderManager
    {
        private readonly ConcurrentDictionary<Type, object> _providers = new ConcurrentDictionary<Type, object>();

        public static FileSystemProviderManager Current { get; } = new FileSystemProviderManager();

        public MediaFileSystem MediaFileSystem { get { return GetFileSystemProvider<MediaFileSystem>(); } }

        public TProvider GetFileSystemProvider<TProvider>() where TProvider : FileSystemWrapper
        {
            return GetFileSystemProvider<TProvider>(() => new PhysicalFileSystem(typeof(TProvider) == typeof(MediaFileSystem) ? "~/media" : "~/App_Data"));
        }

        public TProvider GetFileSystemProvider<TProvider>(Func<IFileSystem> fallback) where TProvider : FileSystemWrapper
        {
            return (TProvider)_providers.GetOrAdd(typeof(TProvider), t => Activator.CreateInstance(t, fallback()));
        }
    }
}
