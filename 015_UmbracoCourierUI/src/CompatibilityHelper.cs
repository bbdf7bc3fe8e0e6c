using System;
using System.Text;

namespace Umbraco.Courier.UI
{
    /// <summary>
    /// Host version checks and the encoding of revision names into tree node ids.
    /// </summary>
    public static class CompatibilityHelper
    {
        private const string EncodedPrefix = "ENC_";

        /// <summary>
        /// The host is of the 4.5-or-newer back office (dialogs through UmbClientMgr).
        /// </summary>
        public static bool IsVersion4dot5OrNewer
        {
            get { return true; }
        }

        /// <summary>
        /// A node id safe in URLs, scripts and tree paths: the prefix and the hex of the UTF-8 bytes.
        /// </summary>
        public static string EncodeTreeNodeId(string id)
        {
            var hex = new StringBuilder(EncodedPrefix);
            foreach (var b in Encoding.UTF8.GetBytes(id))
                hex.Append(b.ToString("x2"));
            return hex.ToString();
        }

        /// <summary>
        /// The name behind an encoded node id, with or without the prefix.
        /// </summary>
        public static string DecodeTreeNodeId(string id)
        {
            if (id.StartsWith(EncodedPrefix))
                id = id.Substring(EncodedPrefix.Length);
            var bytes = new byte[id.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(id.Substring(i * 2, 2), 16);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
