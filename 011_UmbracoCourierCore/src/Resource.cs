/*
 * Describes a single file carried by a revision: where it is packaged from, where it is extracted
 * to, and its temporary path inside a resource folder. Its bytes come either from ResourceContents
 * or from DeferredResourceContent, which is read on first access and then cached. Package copies a
 * server file or given bytes into the resource folder, and Extract places a resource on the site,
 * with TransferFile backing up any existing target first. Every computed path passes through
 * EnsureInside, which throws if the path escapes its base folder. GetHash caches a checksum of the
 * contents.
 */
using System;
using System.Globalization;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Diagnostics.Logging;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.Serialization;
using System.Xml.Serialization;
using Umbraco.Courier.Core.Strategies;
using System.IO;

namespace Umbraco.Courier.Core
{
    public class Resource
    {
        /// <summary>
        /// Cache of the resolved contents; once it is set, ResourceContents returns it without
        /// consulting DeferredResourceContent again.
        /// </summary>
        private byte[] _resolvedBytes;

        /// <summary>
        /// Cached result of GetHash; only a non-empty checksum is stored here, and Clone copies it.
        /// </summary>
        private string _hash;

        /// <summary>
        /// Path in repository that references where a package should be extracted to
        /// </summary>
        public string ExtractToPath { get; set; }

        /// <summary>
        /// Friendly name of the resource item
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Path on server that this resource will be packaged from
        /// </summary>
        public string PackageFromPath { get; set; }

        /// <summary>
        /// True only when deferred content exists and reports either a stream or a byte array.
        /// </summary>
        public bool HasDeferredResourceContents()
        {
            return this.DeferredResourceContent != null && (this.DeferredResourceContent.HasStream || this.DeferredResourceContent.HasBytes);
        }

        [HashIgnore]
        public byte[] ResourceContents
        {
            get
            {
                if (_resolvedBytes != null)
                {
                    return _resolvedBytes;
                }
                
                // A stream takes precedence over bytes; it is read to its end once and the result
                // is cached, so later reads do not touch the stream again.
                if (this.DeferredResourceContent != null)
                {

                    if (this.DeferredResourceContent.HasStream)
                    {
                        _resolvedBytes = this.DeferredResourceContent.ResourceStream.Value.ReadToEnd();
                    }
                    else if (this.DeferredResourceContent.HasBytes)
                    {
                        _resolvedBytes = this.DeferredResourceContent.ResourceBytes.Value;
                    }

                }

                return _resolvedBytes;
            }
            set
            {
                _resolvedBytes = value;

                // Assigning null also disposes and detaches the deferred source, so the getter
                // then returns null instead of re-reading it.
                if (value == null && this.DeferredResourceContent != null)
                {
                    this.DeferredResourceContent.Dispose();
                    this.DeferredResourceContent = null;

                }

            }
        }


        [HashIgnore]
        [XmlIgnore]
        public DeferredResourceContents DeferredResourceContent { get; set; }

        [Obsolete("Do not use this!! This is a cause for a memory leak, if you see this being used call for help")]
        [HashIgnore]
        public string ResourceAsBase64 { get; set; }

        /// <summary>
        /// Path on server which this resource was extracted to 
        /// </summary>
        public string TemporaryStoragePath { get; set; }

        /// <summary>
        /// Indicates whether the item will be physically extracted/packaged
        /// </summary>
        [XmlIgnore]
        [Obsolete("This is not used for anything, it will be removed in future versions")]
        [HashIgnore]
        public bool VirtualResource { get; set; }

        /// <summary>
        /// Indicates whether or not a resource was found on the local server.  Useful for indicating missing dependencies
        /// </summary>
        [XmlIgnore]
        [HashIgnore]
        public bool NotFound { get; set; }

        /// <summary>
        /// Extracts a resource to the server filesystem
        /// </summary>
        public void Extract(string resourceFolder)
        {
            string extractToPath = this.ExtractToPath;

            // The temporary path becomes a relative file name: ~/media/a.jpg loses the tilde, has
            // its slashes replaced by IO.DirSepChar and its leading separator trimmed, giving
            // media, separator, a.jpg. That name is resolved under the resource folder and under
            // its __backup subfolder.
            var tempPath = this.TemporaryStoragePath.TrimStart('~').Replace('/', IO.DirSepChar);
            var fileName = tempPath.TrimStart(IO.DirSepChar);
            var backupFilePath = EnsureInside(Path.Combine(resourceFolder, "__backup"), Path.Combine(resourceFolder, "__backup", fileName));
            string resourcePath = EnsureInside(resourceFolder, Path.Combine(resourceFolder, fileName));

            // The target must resolve inside the site root returned by MapPath("~/"); otherwise
            // EnsureInside throws UnauthorizedAccessException.
            extractToPath = EnsureInside(Context.Current.MapPath("~/"), Context.Current.MapPath(extractToPath));

            var directory = Path.GetDirectoryName(extractToPath);

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Copies from the file in the resource folder, backing up any existing target first.
            this.TransferFile(resourcePath, null, extractToPath, backupFilePath);


        }

     

        public void Extract(byte[] resourceBytes, bool overwrite)
        {

            string extractToPath = this.ExtractToPath;

            var tempPath = this.TemporaryStoragePath.TrimStart('~').Replace('/', IO.DirSepChar);
            var fileName = tempPath.TrimStart(IO.DirSepChar);
            // This overload keeps backups under the revisions path instead of beside a resource
            // folder.
            var backupFolder = Path.Combine(Context.Current.MapPath(Settings.revisionsPath), "__backup");
            var backupFilePath = EnsureInside(backupFolder, Path.Combine(backupFolder, fileName));

            extractToPath = EnsureInside(Context.Current.MapPath("~/"), Context.Current.MapPath(extractToPath));

            // With overwrite false, an existing target is left as it is and only a warning is
            // logged.
            if (overwrite || !File.Exists(extractToPath))
            {
                var directory = Path.GetDirectoryName(extractToPath);

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                

                // An empty source path makes TransferFile write resourceBytes instead of copying a
                // file.
                this.TransferFile(string.Empty, resourceBytes, extractToPath, backupFilePath);
                
            }
            else
            {
                RevisionLog.Instance.Warning(this, "Resources", extractToPath + " skipped as it already exists");
            }
            
           
        }

        /// <summary>
        /// Packages a resource from the server file system into the target resource
        /// </summary>
        public void Package(string resourceFolder)
        {
            string packageFromPath = this.PackageFromPath;

            var tempPath = this.TemporaryStoragePath.TrimStart('~').Replace('/', IO.DirSepChar);
            var fileName = tempPath.TrimStart(IO.DirSepChar);
            string resourcePath = EnsureInside(resourceFolder, Path.Combine(resourceFolder, fileName));

            // Relative paths are mapped to the server; rooted paths are used as given.
            if (!Path.IsPathRooted(packageFromPath))
            {
                packageFromPath = Context.Current.MapPath(packageFromPath);
            }

            if (!File.Exists(Context.Current.MapPath(packageFromPath)))
            {
                // A missing source file packages nothing and reports no error.
                return;
            }

            var directory = Path.GetDirectoryName(resourcePath);
            if (directory == null)
            {
                return;
            }

            // CreateDirectory does nothing when the folder already exists, and File.Copy
            // overwrites any earlier packaged copy.
            Directory.CreateDirectory(directory);
            File.Copy(Context.Current.MapPath(packageFromPath), resourcePath, true);
        }

        public void Package(string resourceFolder, byte[] resourceBytes)
        {
          
            var tempPath = this.TemporaryStoragePath.TrimStart('~').Replace('/', IO.DirSepChar);
            var fileName = tempPath.TrimStart(IO.DirSepChar);
            var resourcePath = EnsureInside(resourceFolder, Path.Combine(resourceFolder, fileName));
            

            var directory = Path.GetDirectoryName(resourcePath);
            if (directory == null)
            {
                return;
            }

            Directory.CreateDirectory(directory);

            // Unlike the file-based overload, nothing is checked before the bytes are written.
            resourceBytes.SaveToFile(resourcePath);
        }


        [Obsolete("Use ResourceExtensions.GetByteArray instead")]
        public byte[] ToByteArray(string rootDirectory)
        {
            return this.GetByteArray(rootDirectory);
        }

        /// <summary>
        /// Makes path absolute and throws unless it lies under baseFolder, compared
        /// case-insensitively; an empty base means the current directory. The added trailing
        /// separator matters: with base C:\site, C:\site\a.txt passes, but C:\site2\a.txt fails
        /// even though it starts with C:\site. The base folder itself also fails.
        /// </summary>
        private static string EnsureInside(string baseFolder, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException(string.Format("Path {0} is outside of {1}", path, baseFolder));
            }

            return fullPath;
        }

       

        /// <summary>
        /// Transfers a file with retry logic - will also backup a file
        /// </summary>
        private void TransferFile(string resourcePath, byte[] fileBytes, string extractToPath, string backupPath)
        {

            // Existence is checked before anything is written, so the final log message reflects
            // whether an earlier file was replaced.
            var fileExists = File.Exists(extractToPath);
            var directory = string.Empty;

            try
            {
                // A backup path over the system limit is logged and rethrown before anything has
                // been written to the target.
                directory = Path.GetDirectoryName(backupPath);
            }
            catch (PathTooLongException exception)
            {
                CourierLogHelper.Error<Resource>(string.Format("Path too long: {0}", backupPath), exception);
                throw;
            }

            // GetDirectoryName returns null for a root path, and then no folder is created.
            if (!Directory.Exists(directory) && directory != null)
            {
                Directory.CreateDirectory(directory);
            }

            // We know the file exists, so we should copy it to the backup location
            if (fileExists)
            {
                // The old file is copied aside before being overwritten, replacing any earlier
                // backup of the same name.
                File.Copy(extractToPath, backupPath, true);
            }

            //Copy the file into position
            if (!string.IsNullOrEmpty(resourcePath) && File.Exists(resourcePath))
            {
                File.Copy(resourcePath, extractToPath, true);
            }
            else
            {
                Action writeBytes = () => File.WriteAllBytes(extractToPath, fileBytes);
                Retry.Do(writeBytes, TimeSpan.FromSeconds(1), 5);
            }

            if (fileExists)
            {
                RevisionLog.Instance.Success(this, "Resources", extractToPath + "  was overwritten with a new version");
                return;
            }

            RevisionLog.Instance.Success(this, "Resources", extractToPath + "  was added");
        }

        /// <summary>
        /// Returns the cached hash if there is one. Otherwise it hashes deferred content first,
        /// then ResourceContents, and returns an empty string when there is nothing to hash.
        /// </summary>
        public string GetHash()
        {
            if (this._hash != null)
            {
                return this._hash;
            }

            if (this.DeferredResourceContent != null)
            {
                var result = string.Empty;

                if (this.DeferredResourceContent.HasStream)
                {
                    var stream = this.DeferredResourceContent.ResourceStream.Value;
                    if (stream == null)
                    {
                        return string.Empty;
                    }
                    // Streams over 500000 bytes are not checksummed and their length is used
                    // instead, so 750000 becomes "750000" and two large files of equal size get
                    // the same hash.
                    if (stream.Length > 500000)
                    {
                        result = stream.Length.ToString(NumberFormatInfo.InvariantInfo);
                    }
                    else
                    {
                        // The second checksum argument is false only for targets under /media/;
                        // ExtractToPath must be non-null here.
                        result = IO.CheckSum(stream, !this.ExtractToPath.StartsWith("/media/"));
                    }
                }
                else if (this.DeferredResourceContent.HasBytes)
                {
                    var bytes = this.DeferredResourceContent.ResourceBytes.Value;
                    if (bytes == null)
                    {
                        return string.Empty;
                    }
                    result = IO.CheckSum(bytes, !this.ExtractToPath.StartsWith("/media/"));

                }

                // Empty results are not cached, so later calls compute the hash again.
                if (result.IsNullOrWhiteSpace())
                {
                    return string.Empty;
                }

                this._hash = result;
                return this._hash;
            }

            // Reached only when there is no deferred content, so this hashes bytes that were
            // assigned directly.
            if (this.ResourceContents != null)
            {
                var result = IO.CheckSum(this.ResourceContents, !this.ExtractToPath.StartsWith("/media/"));

                if (result.IsNullOrWhiteSpace())
                {
                    return string.Empty;
                }

                this._hash = result;
                return this._hash;
            }

            return string.Empty;
        }

        /// <summary>
        /// Creates a copy of this object that shares its contents
        /// </summary>
        public Resource Clone()
        {
           
            // Reading ResourceContents here resolves and caches the source's deferred content if
            // needed. The copy then shares that array and the same DeferredResourceContent object,
            // so disposing it through one instance affects the other. ResourceContents is assigned
            // before DeferredResourceContent, so a null value disposes nothing.
            var output = new Resource
            {
                ExtractToPath = this.ExtractToPath,
                _hash = this._hash,
                Name = this.Name,
                NotFound = this.NotFound,
                PackageFromPath = this.PackageFromPath,
                ResourceContents = this.ResourceContents,
                TemporaryStoragePath = this.TemporaryStoragePath,
                DeferredResourceContent = this.DeferredResourceContent
            };


            return output;

        }
    }
}
