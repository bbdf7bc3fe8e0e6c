/*
 * Backslash-escapes forward slashes, backslashes and single quotes in a string so it can sit
 * inside a JSON or script string literal.
 */
namespace Umbraco.Forms.Core.Data
{
    public class JsonHelper
    {
        public static string EscapeStringValue(string value)
        {
            // The value must not be null, because its Length is read here; the builder starts at
            // the input length, which is the output length when nothing needs escaping.
            var sb = new System.Text.StringBuilder(value.Length);
            // Each special character becomes two, so "a/b's" comes out as "a\/b\'s", and every
            // other character is copied unchanged.
            foreach (var c in value)
            {
                switch (c)
                {
                    case '/':
                        sb.AppendFormat(@"{0}{1}", '\\', '/');
                        continue;
                    case '\\':
                        sb.AppendFormat(@"{0}{0}", '\\');
                        continue;
                    case '\'':
                        sb.AppendFormat(@"{0}{1}", '\\', '\'');
                        continue;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

    }
}
