// Stand-in for the CMS host (v7 era): the string extensions the parts call. Not the host itself.
using System.Linq;
using System.Text.RegularExpressions;
using Umbraco.Core.Strings;

namespace Umbraco.Core
{
    public static partial class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value) { return string.IsNullOrWhiteSpace(value); }

        /// <summary>CamelCase: split on non-alphanumerics, first word lower-case, the next words capitalised.</summary>
        public static string ToCleanString(this string text, CleanStringType stringType)
        {
            var words = Regex.Split(text ?? "", "[^A-Za-z0-9]+").Where(w => w.Length > 0).ToList();
            return string.Concat(words.Select((w, i) => i == 0
                ? char.ToLowerInvariant(w[0]) + w.Substring(1)
                : char.ToUpperInvariant(w[0]) + w.Substring(1)));
        }
    }
}

namespace Umbraco.Core.Strings
{
    public enum CleanStringType
    {
        CamelCase
    }
}
