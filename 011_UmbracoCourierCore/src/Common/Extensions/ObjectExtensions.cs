/*
 * Helpers for null-tolerant event raising, disposal and member access, and for splitting sequences
 * into fixed-size groups. They also parse trimmed strings with invariant rules, hash strings,
 * bytes or streams with SHA1 into lowercase hex, and write bytes to files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Umbraco.Courier.Core.Common.Extensions
{
    /// <summary>
    /// Extension methods of the engine.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Raises the event; nothing happens when nobody listens.
        /// </summary>
        public static void Raise<T>(this EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            // The handler is a parameter, so the null check and the call see the same delegate,
            // even if a subscriber detaches in between.
            if (handler != null)
                handler(sender, args);
        }

        public static void DisposeIfDisposable(this object input)
        {
            // "as" gives null for a null or non-disposable input, so both cases do nothing.
            var disposable = input as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }

        public static TResult IfNotNull<T, TResult>(this T input, Func<T, TResult> func) where T : class
        {
            // Null input gives default(TResult), for example null for a string result or 0 for an
            // int result.
            return input == null ? default(TResult) : func(input);
        }

        /// <summary>
        /// Splits the sequence into groups of the given size (the last one may be smaller);
        /// a size of 0 or less gives one group.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> InGroupsOf<T>(this IEnumerable<T> source, int groupSize)
        {
            if (source == null) throw new ArgumentNullException("source");
            // Because this is an iterator, the null check above throws only when enumeration
            // starts; the list makes the source enumerate once.
            var list = source.ToList();
            if (groupSize <= 0)
            {
                // With a size of 0 or less, the whole list is one group, even when it is empty.
                yield return list;
                yield break;
            }
            // Five items in groups of 2 give [0,1], [2,3] and [4]; an empty source gives no groups
            // at all.
            for (var i = 0; i < list.Count; i += groupSize)
                yield return list.Skip(i).Take(groupSize).ToList();
        }
    }

    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static string InvariantFormat(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static bool? ParseBool(this string value)
        {
            bool result;
            // Trims first, so " True " gives true; "yes" or null give null rather than false.
            return value != null && bool.TryParse(value.Trim(), out result) ? result : (bool?)null;
        }

        public static int? ParseInt(this string value, NumberStyles styles)
        {
            int result;
            // Uses invariant culture with the caller's styles; for example, "1,000" with
            // NumberStyles.Number gives 1000, and unparsable text gives null.
            return value != null && int.TryParse(value.Trim(), styles, CultureInfo.InvariantCulture, out result) ? result : (int?)null;
        }

        public static string HashSHA1(this string value)
        {
            // A null string hashes the same as an empty string.
            return (value == null ? new byte[0] : Encoding.UTF8.GetBytes(value)).HashSHA1();
        }

        public static string HashSHA1(this byte[] bytes)
        {
            using (var sha = SHA1.Create())
                return Hex(sha.ComputeHash(bytes ?? new byte[0]));
        }

        public static string HashSHA1(this Stream stream)
        {
            // A seekable stream is hashed from its start and then put back where it was; a
            // non-seekable stream is hashed from its current position and consumed.
            long? position = stream.CanSeek ? stream.Position : (long?)null;
            if (position.HasValue) stream.Position = 0;
            try
            {
                using (var sha = SHA1.Create())
                    return Hex(sha.ComputeHash(stream));
            }
            finally
            {
                if (position.HasValue) stream.Position = position.Value;
            }
        }

        private static string Hex(byte[] hash)
        {
            var sb = new StringBuilder(hash.Length * 2);
            foreach (var b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    public static class StreamExtensions
    {
        public static byte[] ReadToEnd(this Stream stream)
        {
            return Helpers.IO.ReadToEnd(stream);
        }

        public static void SaveToFile(this byte[] bytes, string path)
        {
            // WriteAllBytes creates the file or overwrites an existing one.
            File.WriteAllBytes(path, bytes);
        }
    }
}
