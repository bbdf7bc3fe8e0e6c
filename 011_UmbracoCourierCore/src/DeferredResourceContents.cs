using System;
using System.IO;

namespace Umbraco.Courier.Core
{

    /// <summary>
    /// Having one object that supports reading devived from different options, will, if it's a stream,
    ///  set it's postition to 0 on every read.
    /// In cases wheren you don't know if the reader is a stream reader or a byte reader, you could call
    /// either HasStream, or both HasStream and HasBytes.
    /// 
    /// Example:
    /// if(resources.HasBytes)
    /// {
    ///     resources.ResourceBytes
    /// }
    /// else if(resources.HasStream)
    /// {
    ///     resources.ResourceStream
    /// }
    /// 
    /// If a consumer of this class only cares about Streams, it can just disregard the ResourceBytes Lazy.
    /// Note that given the very same file, the streams should always contain an answer, where-as the
    /// byte-arrays will be null as long as the file doesn't exist.
    /// </summary>
    public class DeferredResourceContents : IDisposable
    {
        /// <summary>
        /// Empty constructor, as this is the only used constructor, it's the one used when the stream is not availble.
        /// </summary>
        public DeferredResourceContents() { }

        /// <summary>
        /// Constraints down the use of this class so that either Streams or Bytes are available.
        /// </summary>
        /// <param name="resourceStream"></param>
        public DeferredResourceContents(Lazy<Stream> resourceStream)
        {
            // Each constructor sets only one loader, so HasStream and HasBytes are never both true
            // right after construction. The public setters can still change that.
            if (resourceStream == null)
                throw new ArgumentNullException("resourceStream");
            ResourceStream = resourceStream;
        }

        /// <summary>
        /// Constraints down the use of this class so that either Streams or Bytes are available.
        /// </summary>
        /// <param name="resourceBytes"></param>
        public DeferredResourceContents(Lazy<byte[]> resourceBytes)
        {
            if (resourceBytes == null)
                throw new ArgumentNullException("resourceBytes");
            ResourceBytes = resourceBytes;
        }

        /// <summary>
        /// Helper property to see if there's a stream present
        /// </summary>
        public bool HasStream => ResourceStream != null;

        /// <summary>
        /// Helper property to see if there's an array of bytes available
        /// </summary>
        public bool HasBytes => ResourceBytes != null;

        /// <summary>
        /// The Lazy-loader for the stream
        /// </summary>
        public Lazy<Stream> ResourceStream { get; set; }

        /// <summary>
        /// The Lazy-loader for the array of bytes
        /// </summary>
        public Lazy<byte[]> ResourceBytes { get; set; }

        /// <summary>
        /// Disposes the stream, if the stream is availabe and won't throw exceptions.
        /// </summary>
        public void Dispose()
        {
            // Reading Value runs the stream loader if it has not run yet, so disposing may open a
            // stream only to close it. Any exception from loading or closing is swallowed.
            if (HasStream)
            {
                try
                {
                    ResourceStream.Value.Dispose();
                }
                catch
                {
                    // in case the Stream throws exceptions when disposing it one way or the other,
                    // we merrily ignore those.
                }
                // Clearing the loader makes HasStream false, so a second Dispose does nothing.
                ResourceStream = null;
            }
            if (HasBytes)
            {
                // Bytes need no disposal; dropping the loader only releases the reference.
                ResourceBytes = null;
            }
        }
    }
}
