using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using Umbraco.Courier.Core.Common.Extensions;

namespace Umbraco.Courier.Core.Helpers
{
    using System.ComponentModel;

    /// <summary>
    /// Path helpers for the hosted site. A Windows drive letter or a leading backslash marks an
    /// absolute path, and the root directory is found once and cached in m_rootDir.
    /// </summary>
    public class IO
    {
        public static Char DirSepChar
        {
            get { return Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// Delete a directory path no matter what - will go into all directories and remove the readonly
        /// attribute and files
        /// </summary>
        /// <remarks>
        /// This is just in case a directory has too many files (i.e. .svn folder)
        /// </remarks>
        public static void DeleteDirectory(string path)
        {
            var files = Directory.GetFiles(path);
            var dirs = Directory.GetDirectories(path);

            // The file list is taken before deleting. The existence check skips entries that are
            // already gone, and clearing attributes lets read-only files be deleted.
            foreach (var file in files)
            {
                if (File.Exists(file))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
            }

            foreach (var dir in dirs)
            {
                DeleteDirectory(dir);
            }

            // The non-recursive delete succeeds only because all files and subfolders were removed
            // above.
            Directory.Delete(path, false);
        }

        public static string CheckSumFromStream(MemoryStream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            return CheckSum(stream);
        }

        public static string CheckSumFromString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var buffer = Settings.Encoding.GetBytes(value);
            return CheckSum(buffer);
        }

        /// <summary>
        /// CheckSum a string value
        /// </summary>
        public static string CheckSumFromString(string value, bool normalizeLineEndings)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            using (var sr = new StringReader(value))
            using (var ms = NormalizeLineBreaks(sr))
            {
                return CheckSumFromStream(ms);
            }
        }

        public static string CheckSum(string absolutePath)
        {
            return CheckSum(absolutePath, false);
        }

        public static string CheckSum(string absolutePath, bool normalizeLineEndings)
        {
            if (string.IsNullOrEmpty(absolutePath))
            {
                return string.Empty;
            }

            // A missing file gives the same empty string as an empty path. Callers cannot tell it
            // apart from empty input.
            if (!File.Exists(absolutePath))
            {
                // No file at path
                return string.Empty;
            }

            using (var stream = new FileStream(absolutePath, FileMode.Open, FileAccess.Read))
            {
                return CheckSum(stream, normalizeLineEndings);
            }
        }

        /// <summary>
        /// Checksums binary content
        /// </summary>
        public static string CheckSum(byte[] bytes)
        {
            return CheckSum(bytes, false);
        }

        /// <summary>
        /// Checksums binary content
        /// </summary>
        public static string CheckSum(byte[] bytes, bool normalizeLineEndings)
        {
            var buffer2 = normalizeLineEndings ? NormalizeLineBreaks(bytes) : bytes;
            return buffer2.HashSHA1();
        }

        public static string CheckSum(Stream stream)
        {
            return CheckSum(stream, false);
        }

        public static string CheckSum(Stream stream, bool normalizeLineEndings)
        {
            string value;

            if (normalizeLineEndings)
            {
                using (var ms = NormalizeLineBreaks(stream))
                {
                    value = ms.HashSHA1();
                }
            }
            else
            {
                value = stream.HashSHA1();
            }

            return value;
        }

        /// <summary>
        /// Returns the root path of the application (derived from the currently executing assembly)
        /// </summary>
        public static string GetRootDirectory()
        {
            // BaseDirectory is used with any trailing separator removed, so callers can append the
            // separator themselves.
            return !string.IsNullOrEmpty(Context.Current.BaseDirectory) ? Context.Current.BaseDirectory.TrimEnd(DirSepChar) : GetRootDirectorySafe();
        }

        public static bool HasHttpContextAvailable()
        {
            return HttpContext.Current != null;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This is not used and will be removed from the codebase")]
        public static ItemIdentifier IdFromFile(string filePath)
        {
            var doc = new XmlDocument();

            doc.Load(filePath);

            var node = doc.SelectSingleNode("/*/ItemId");

            var id = new ItemIdentifier(Xml.GetNodeValue(node.SelectSingleNode("Id")), new Guid(Xml.GetNodeValue(node.SelectSingleNode("ProviderId"))));
            //avoid memory leaks.. not sure if needed...
            doc = null;
            return id;
        }

        /// <remarks>
        ///  NOTE: in order for this to work, the file paths must be in the exact same casing as the FilterFiles setting
        /// </remarks>
        public static bool IgnoreFile(string path)
        {
            //just add our full directories....
            var tmp = path.TrimStart('~');
            // A leading '~' is stripped so "~/bin/x.dll" is compared as "/bin/x.dll". An exact
            // match is tried first, then each filter as a wildcard.
            if (Settings.ResourceFilters.Contains(tmp))
            {
                return true;
            }

            foreach (var pattern in Settings.ResourceFilters)
            {
                var reg = new Regex(WildcardToRegex(pattern));
                if (reg.Match(tmp).Success)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if an assembly file (relative path) is a core umbraco/cms assembly (i.e. the umbraco dll's)
        /// </summary>
        public static bool IsCoreAssembly(string assemblyFile)
        {
            // Comparison is case-insensitive because both sides are lowered. Example:
            // "bin\Umbraco.dll" becomes "bin/umbraco.dll", then "umbraco.dll", then "umbraco"
            // (Substring keeps "umbraco." and Trim removes the dot).
            string filename = assemblyFile.ToLower().Replace(DirSepChar, '/');

            //get the path after the /bin/
            if (filename.Contains('/'))
            {
                filename = filename.Substring(filename.LastIndexOf('/')).Trim('/');
            }

            if (filename.EndsWith(".dll"))
            {
                //remove the .dll from the comparison
                filename = filename.Substring(0, filename.LastIndexOf('.') + 1).Trim('.');
            }

            var coreAssemblies = "umbraco.MacroRenderings,umbraco,businesslogic,cms,controls,umbraco.editorControls,Examine,umbraco.DataLayer,umbraco.Linq.Core,interfaces,umbraco.providers,UmbracoExamine".ToLower().Split(',');

            return coreAssemblies.Contains(filename);
        }

        public static string MakeRelative(
            string absolutePath)
        {
            // The root is removed wherever it appears, using case-sensitive ordinal matching.
            // Example: root "C:\site" and "C:\site\css\a.css" give "\css\a.css", then "css/a.css",
            // then "~/css/a.css".
            string relativePath = absolutePath.Replace(GetRootDirectory(), string.Empty);

            // Set seperators
            relativePath = relativePath.Replace('\\', '/').TrimStart('/');

            // turn into relative path
            relativePath = "~/" + relativePath;

            return relativePath;
        }

        /// <summary>
        /// Checks the file to see if it exists (relative or absolute and file system or virtual)
        /// </summary>
        public static bool FileExists(string path)
        {
            if (!IsFile(path))
            {
                return false;
            }

            try
            {
                // Only paths without a drive letter go to the VirtualPathProvider. Any exception
                // from it is swallowed and the check falls back to the mapped physical path.
                if (IsRelative(path, false) && HostingEnvironment.VirtualPathProvider.FileExists(path))
                {
                    return true;
                }
            }
            catch
            {
                // NOTE: A bug in virtualpath provider meant that relative paths that use backslash in the directory structure throw errors
            }

            return File.Exists(Context.Current.MapPath(path));
        }

        /// <summary>
        /// Determines if a path is a file (not empty, not the root and not an anchor, mailto or ftp link)
        /// </summary>
        private static bool IsFile(string url)
        {
            // Null, empty, the site root "/", anchors, and mailto or ftp links are not files.
            // Prefix checks ignore case.
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            if (url == "/")
            {
                return false;
            }

            var strLower = url.ToLower();

            // Check if it's an anchored url
            if (strLower.StartsWith("#"))
            {
                return false;
            }

            if (strLower.StartsWith("mailto:"))
            {
                return false;
            }

            if (strLower.StartsWith("ftp:"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the directory to see if it exists (relative or absolute and file system or virtual)
        /// </summary>
        public static bool DirectoryExists(string path)
        {
            if (HostingEnvironment.VirtualPathProvider.DirectoryExists(path))
            {
                return true;
            }

            return Directory.Exists(Context.Current.MapPath(path));
        }

        /// <summary>
        /// Returns the directory part of the relative (web path)
        /// </summary>
        public static string DirectoryPart(string relativePath)
        {
            // Example: "/css/site/" becomes "/css/site", then "/css/", then "/css/". A value with
            // no '/' gives "/".
            var strWorking = relativePath.TrimEnd('/');

            var dirPath = strWorking.Substring(0, strWorking.LastIndexOf('/') + 1).TrimEnd('/');

            return dirPath + "/";
        }

        /// <summary>
        /// Any invalid filename characters are replaced
        /// </summary>
        public static string SanitizeFileName(string name)
        {
            // The invalid characters are escaped so they are literal inside the character class.
            // Matches are removed, not replaced, and '~' is removed as well.
            var regSearch = Regex.Escape(new string(Path.GetInvalidFileNameChars()));

            var regInvalidChars = string.Format("[{0}]", regSearch);

            return Regex.Replace(name, regInvalidChars, "").Replace("~", "");
        }

        public static MemoryStream NormalizeLineBreaks(TextReader input)
        {
            var ms = new MemoryStream();

            using (var output = new InvariantStreamWriter(ms, true))
            {
                // '\r' is always dropped, so "\r\n" becomes "\n", while a lone '\r' disappears
                // instead of becoming a line break. U+2028 and U+2029 are written as "\n". The
                // caller owns and disposes the returned stream.
                for (var cRaw = input.Read(); cRaw != -1; cRaw = input.Read())
                {
                    var c = (char)cRaw;
                    switch (c)
                    {
                        case '\r':
                            continue;

                        case '\n':
                        case '\u2028':
                        case '\u2029':
                            output.Write("\n");
                            break;

                        default:
                            output.Write(c);
                            break;
                    }
                }

                output.Flush();

                return ms;
            }
        }

        public static byte[] NormalizeLineBreaks(byte[] bytes)
        {
            // The bytes are decoded with Settings.Encoding before normalizing. Input that is not
            // valid in that encoding may not round-trip.
            var str = Settings.Encoding.GetString(bytes);

            using (var input = new StringReader(str))
            {
                using (var outStream = NormalizeLineBreaks(input))
                {
                    return outStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads the given Stream from the start (if it can seek) to end and replaces all 
        /// line break occurrances with Unix line breaks ('\n').
        /// </summary>
        /// <param name="stream">The stream to filter.</param>
        /// <returns>A stream with content from original stream with all 
        /// occurrances of Windows line breaks replaced with Unix line breaks.</returns>
        public static MemoryStream NormalizeLineBreaks(Stream stream)
        {
            // The stream is rewound so the whole content is read, whatever has already been
            // consumed. BOM detection is on, so a leading byte-order mark is consumed rather than
            // copied to the output.
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            // NOTE: Leave open the stream
            using (var input = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
            {
                return NormalizeLineBreaks(input);
            }
        }

        /// <summary>
        /// Every failure returns false with the message, including non-2xx responses that
        /// GetResponse throws as WebException, and non-HTTP schemes where the cast yields null and
        /// the next line throws.
        /// </summary>
        public static bool UrlConnectionTest(string url, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                var webRequest = WebRequest.Create(url) as HttpWebRequest;
                // 30000 ms is 30 seconds.
                webRequest.Timeout = 30000;
                using (var webResponse = webRequest.GetResponse() as HttpWebResponse)
                {
                    // Only 200 counts as reachable. Other success codes throw here and are
                    // reported by the general catch.
                    if (webResponse.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception("Error locating web service");
                    }
                }
            }
            catch (WebException webException)
            {
                errorMessage = string.Format("Error testing connection to web service at \"{0}\":\r\n{1}", url, webException);
                Trace.TraceError(errorMessage);
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("Error testing connection to web service at \"{0}\":\r\n{1}", url, ex);
                Trace.TraceError(errorMessage);
                return false;
            }

            return true;
        }

        public static string WildcardToRegex(string pattern)
        {
            // The whole value must match because of the anchors, and matching is case-sensitive.
            // Example: "*.config" becomes "^.*\.config$".
            return "^" + Regex.Escape(pattern).
                    Replace(@"\*", ".*").
                    Replace(@"\?", ".") + "$";
        }

        public static bool WildCardMatch(string wildcard, string value)
        {
            var pattern = new Regex(WildcardToRegex(wildcard));

            return pattern.Match(value).Success;
        }

        /// <summary>
        /// Determines if a path is relative (non-drive specific)
        /// </summary>
        public static bool IsRelative(string path, bool validatePath = true)
        {
            // A drive letter in the second character marks an absolute path. Anything IsFile
            // rejects, including null or empty, counts as relative.
            // A drive letter is "X:" (VolumeSeparatorChar is '/' on Mono/Linux).
            if (IsFile(path) && path.Length >= 2 && path[1] == ':')
            {
                return false;
            }

            // An absolute Unix path under the site's physical root is not relative.
            if (IsFile(path) && IsUnderPhysicalRoot(path, Context.Current.BaseDirectory))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Return the current root directory without checking the HttpContext (in case it is null, i.e. hosted in some other application)
        /// </summary>
        private static string GetRootDirectorySafe()
        {
            // The first result is cached for the life of the AppDomain. Concurrent first calls
            // only compute the same value twice.
            if (!string.IsNullOrEmpty(m_rootDir))
            {
                return m_rootDir;
            }

            string codeBase = Assembly.GetExecutingAssembly().CodeBase;

            // LocalPath keeps the leading '/' of a Unix path.
            string strRoot = Path.GetDirectoryName(new Uri(codeBase).LocalPath);

            // Walk up to the nearest folder named "bin"; without one, the assembly folder is the root.
            var binDir = strRoot;
            while (binDir != null && !string.Equals(Path.GetFileName(binDir), "bin", StringComparison.OrdinalIgnoreCase))
            {
                binDir = Path.GetDirectoryName(binDir);
            }

            m_rootDir = binDir != null ? Path.GetDirectoryName(binDir) : strRoot;
            return m_rootDir;
        }

        /// <summary>
        /// Reads a stream from the start (if it can seek) to end into a byte array and restores the position afterwards
        /// </summary>
        public static byte[] ReadToEnd(Stream stream)
        {
            long initialPosition = 0;

            if (stream.CanSeek)
            {
                initialPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                var buffer = new byte[4096];
                int totalBytesRead = 0;
                int bytesRead;
                // Reads fill the buffer from totalBytesRead onward, so each call only asks for the
                // space that is left. When the buffer is exactly full and the probe below finds no
                // more data, the next Read asks for 0 bytes, gets 0, and the loop ends.
                while ((bytesRead = stream.Read(buffer, totalBytesRead, buffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    if (totalBytesRead == buffer.Length)
                    {
                        // Could be at the end...
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            // Resize
                            var newBuffer = new byte[buffer.Length*2];
                            Buffer.BlockCopy(buffer, 0, newBuffer, 0, buffer.Length);
                            Buffer.SetByte(newBuffer, totalBytesRead, (byte) nextByte);
                            buffer = newBuffer;
                            totalBytesRead++;
                        }
                    }
                }

                // Size correctly
                var returnBuffer = buffer;
                // The array is trimmed to the bytes read. When the size is exactly a power-of-two
                // multiple of 4096, the working buffer is returned without a copy.
                if (buffer.Length != totalBytesRead)
                {
                    returnBuffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(buffer, 0, returnBuffer, 0, totalBytesRead);
                }

                return returnBuffer;
            }
            finally
            {
                // The caller's position is restored even if a read throws. A stream that cannot
                // seek is read from wherever it currently stands.
                if (stream.CanSeek)
                {
                    stream.Position = initialPosition;
                }
            }
        }

        /// <summary>
        /// Maps a virtual path or relative path to an absolute path
        /// </summary>
        /// <param name="path">The virtual path. eg "~/path/page.aspx" or "/virtual/page.aspx"
        /// or already absolute "c:\path\page.aspx"</param>
        /// <param name="useHttpContext">Boolean value indicating if HostingEnvironment.MapPath will be used</param>
        /// <param name="basedirectory">the base directory to map</param>
        /// <returns>Maps the path.</returns>
        /// <remarks>
        /// If useHttpContext is false the path is combined with the base directory (or the application root),
        /// this means that this class can be used in an AppDomain that is not hosted in IIS
        /// </remarks>
        internal static string MapPath(string path, bool useHttpContext, string basedirectory)
        {
            //Check if the path is already mapped
            // A drive letter is "X:"; on Mono/Linux Path.VolumeSeparatorChar is '/', so
            // every "~/..." path counted as mapped.
            if ((path.Length >= 2 && path[1] == ':') || (path.StartsWith("\\")))
            {
                return path;
            }

            // On Mono/Linux an absolute path has no drive letter; one under the site's
            // physical root is already mapped and must not be mapped again.
            if (IsUnderPhysicalRoot(path, basedirectory))
            {
                return path;
            }

            if (useHttpContext)
            {
                // Check is this is a relative path, then use HostingEnvironment.MapPath
                if (!string.IsNullOrEmpty(path) && path.StartsWith("~"))
                {
                    return HostingEnvironment.MapPath(path);
                }

                // A rooted or bare path is made app-relative, e.g. "/css/a.css" or "css/a.css"
                // become "~/css/a.css".
                return HostingEnvironment.MapPath("~/" + path.TrimStart('/'));
            }

            //HttpServerUtility.MapPath fails when there is no HttpContext. Then, we need to make our own implementation.
            string rootDir = (!string.IsNullOrEmpty(basedirectory))
                ? basedirectory
                : GetRootDirectorySafe();

            // Get rid of any tildes and double-slashes, both of which can cause the Combine to only use the second segment,
            // which obviously breaks the site
            string cleanPath = path.TrimStart('~', '/').Replace('/', DirSepChar);

            // Combine and return
            return rootDir + DirSepChar + cleanPath;
        }


        private static string m_rootDir = "";

        /// <summary>
        /// True for a rooted path that starts with the physical root (the base directory, else
        /// the hosting environment's application path).
        /// </summary>
        private static bool IsUnderPhysicalRoot(string path, string basedirectory)
        {
            var root = !string.IsNullOrEmpty(basedirectory) ? basedirectory : HostingEnvironment.ApplicationPhysicalPath;
            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(path) || !Path.IsPathRooted(path))
            {
                return false;
            }
            root = root.TrimEnd('/', '\\');
            return path.Length > root.Length
                ? path.StartsWith(root, StringComparison.Ordinal) && (path[root.Length] == '/' || path[root.Length] == '\\')
                : path == root;
        }
    }
}
