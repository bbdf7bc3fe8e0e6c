using System;
using System.Text;

namespace Umbraco.Courier.Core
{
    public static class Extensions
    {
        /// <summary>
        /// Case-aware replace of every occurrence of oldValue. When oldValue equals newValue the
        /// input is returned unchanged. An empty oldValue matches at every index, inserting
        /// newValue between characters.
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

                // The search resumes one past the last match start, so overlapping matches are
                // found, e.g. "aa" in "aaa" matches at 0 and 1.
                while ((startIndex = original.IndexOf(oldValue, startIndex + 1, comparisionType)) >= 0)
                {
                    sb.Append(original, lastIndex, startIndex - lastIndex);
                    sb.Append(newValue);
                    lastIndex = startIndex + oldValue.Length;
                }
                sb.Append(original, lastIndex, original.Length - lastIndex);

                result = sb.ToString();
            }

            return result;
        }
    }
}
