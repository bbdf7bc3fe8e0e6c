using System;
using System.IO;
using System.Web.Hosting;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Logging;
using File = System.IO.File;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Extension methods for resource
    /// </summary>
    public static class ResourceExtensions
    {
        /// <summary>
        /// Checks if the resource file exists
        /// </summary>
        /// <param name="resource">ResourceIdentifier of the file</param>
        /// <param name="rootDirectory"></param>
        /// <returns>True if the file exists otherwise false</returns>
        public static bool FileExists(this Resource resource, string rootDirectory)
        {
            // Joins root and path with one slash. For example, "~/media/" and "/a.jpg" give
            // "~/media//a.jpg", which the next step turns into "~/media/a.jpg".
            var path = rootDirectory.TrimEnd('/') + "/" + resource.TemporaryStoragePath;

            // Clean up just in case!
            path = path.Replace("//", "/");

            return IO.FileExists(path);
        }

        /// <summary>
        /// Gets the resource as a byte array
        /// </summary>
        /// <param name="resource">Resource identifier</param>
        /// <param name="rootDirectory"></param>
        /// <returns>Null if resource doesn't exist or an array of size 0 if it does exist but there is no data.</returns>
        public static byte[] GetByteArray(this Resource resource, string rootDirectory)
        {
            var path = rootDirectory.TrimEnd('/') + "/" + resource.TemporaryStoragePath;

            // Clean up just in case!
            path = path.Replace("//", "/");

            if (IO.FileExists(path))
            {
                // Relative paths are read through the hosting virtual path provider; all other
                // paths are read straight from disk.
                if (IO.IsRelative(path, true))
                {
                    using (var stream = HostingEnvironment.VirtualPathProvider.GetFile(path).Open())
                    {
                        // A null stream marks the resource as not found, the same as a missing
                        // file.
                        if (stream == null)
                        {
                            CourierLogHelper.Info<Resource>("Could not open stream for path: " + path);
                            resource.NotFound = true;
                            return null;
                        }

                        // make sure we're at the beginning, then read
                        stream.Position = 0;
                        // An out-of-memory failure is logged with the path and rethrown. NotFound
                        // keeps its earlier value in that case.
                        try
                        {
                            var res = IO.ReadToEnd(stream);
                            resource.NotFound = false;
                            return res;
                        }
                        catch(OutOfMemoryException memoryException)
                        {
                            CourierLogHelper.Error<Resource>("File is too large to be handled by Courier: " + path, memoryException);
                            throw;
                        }
                    }
                }
                else
                {
                    resource.NotFound = false;
                    return File.ReadAllBytes(path);
                }
            }

            // Reached only when the file is missing. Setting NotFound lets callers tell this apart
            // from an empty file, which returns a zero-length array.
            resource.NotFound = true;

            return null;
        }

        /// <summary>
        /// Gets a stream of a resource
        /// </summary>
        /// <param name="resource">Resource identifier</param>
        /// <param name="rootDirectory"></param>
        /// <returns>Null if resource doesn't exist</returns>
        public static Stream GetStream(this Resource resource, string rootDirectory)
        {
            var path = rootDirectory.TrimEnd('/') + "/" + resource.TemporaryStoragePath;

            // Clean up just in case!
            path = path.Replace("//", "/");

            // The returned stream is not disposed here, so the caller owns it and must dispose it.
            if (IO.FileExists(path))
            {
                if (IO.IsRelative(path, true))
                {
                    // NotFound is set before Open is called, so whatever Open returns, including
                    // null, is passed back with NotFound false.
                    resource.NotFound = false;
                    return HostingEnvironment.VirtualPathProvider.GetFile(path).Open();
                }

                resource.NotFound = false;
                return File.OpenRead(path);
            }

            resource.NotFound = true;

            return null;
        }
    }
}
