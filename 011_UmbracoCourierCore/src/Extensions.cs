using System;
using System.Text;

namespace Umbraco.Courier.Core
{
    public static class Extensions
    {
        /// <summary>
        /// Case-aware replace of every occurrence of oldValue. When oldValue equals newValue the
        /// input is returned unchanged. An empty oldValue matches at every index, inserting
        /// newValue before, between and after the characters.
        /// </summary>
        public static string Replace(this string original, string oldValue, string newValue, StringComparison comparisionType)
        {
            if (oldValue == null) throw new ArgumentNullException("oldValue");
            if (newValue == null) throw new ArgumentNullException("newValue");

            string result = original;

            if (oldValue != newValue)
            {
                int startIndex = -1;
                int lastIndex = 0;
                StringBuilder sb = new StringBuilder();

                // The search resumes at the end of the last match, so matches do not overlap,
                // e.g. "aa" in "aaa" matches only at 0.
                while (startIndex < original.Length && (startIndex = original.IndexOf(oldValue, startIndex + 1, comparisionType)) >= 0)
                {
                    sb.Append(original, lastIndex, startIndex - lastIndex);
                    sb.Append(newValue);
                    lastIndex = startIndex + oldValue.Length;
                    startIndex = Math.Max(startIndex, lastIndex - 1);
                }
                sb.Append(original, lastIndex, original.Length - lastIndex);

                result = sb.ToString();
            }

            return result;
        }
    }
}
