using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Umbraco.Courier.Core.Helpers
{
    /// <summary>
    /// An IO stream writer that always writes in UTF-8 invariant culture
    /// </summary>
    internal class InvariantStreamWriter : StreamWriter
    {
        /// <summary>
        /// Makes sure the writer always uses UTF-8 and no Byte Order Mark
        /// </summary>
        /// <remarks>
        /// We cannot  use the StreamWriter.Null because that field is read only and we cannot modify the encoding
        /// </remarks>
        private static readonly System.Text.UTF8Encoding BomLessEncoding = new System.Text.UTF8Encoding(false);

        private readonly IFormatProvider _formatProvider;

        /// <summary>
        /// Uses a 1024-character buffer. With leaveOpen true, disposing the writer leaves the
        /// caller's stream open.
        /// </summary>
        public InvariantStreamWriter(Stream stream, bool leaveOpen = false)
            : base(stream, BomLessEncoding, 1024, leaveOpen)
        {
            _formatProvider = System.Globalization.CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// This override makes numbers and dates written through format calls use invariant
        /// culture, whatever the thread culture is.
        /// </summary>
        public override IFormatProvider FormatProvider
        {
            get { return _formatProvider; }
        }
    }
}
