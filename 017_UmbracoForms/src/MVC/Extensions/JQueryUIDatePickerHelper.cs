/*
 * Converts a .NET date pattern into the jQuery UI datepicker notation, with the parameterless
 * overload using the current thread culture's short date pattern. Replacements run in sequence on
 * the same string, so their order decides the result.
 */
using System;
using System.Web.Mvc;

namespace Umbraco.Forms.MVC.Extensions
{
    public static class JQueryUIDatePickerHelper
    {
        public static string ConvertDateFormat(this HtmlHelper html)
        {
            return ConvertDateFormat(html, System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern);
        }

        public static string ConvertDateFormat(this HtmlHelper html, string format)
        {
            var convertedFormat = format;
            // The longer token goes first, since replacing "ddd" first would turn "dddd" into
            // "Dd".
            convertedFormat = convertedFormat.Replace("dddd", "DD");
            convertedFormat = convertedFormat.Replace("ddd", "D");

            // Only one month branch runs, so the "MM" produced from "MMMM" is not lowered again to
            // "mm".
            if (convertedFormat.Contains("MMMM"))
            {
                convertedFormat = convertedFormat.Replace("MMMM", "MM");
            }
            else if (convertedFormat.Contains("MMM"))
            {
                convertedFormat = convertedFormat.Replace("MMM", "M");
            }
            else if (convertedFormat.Contains("MM"))
            {
                convertedFormat = convertedFormat.Replace("MM", "mm");
            }
            else
            {
                convertedFormat = convertedFormat.Replace("M", "m");
            }

            // For example, "M/d/yyyy" passes through the final branch to "m/d/yyyy" and then
            // becomes "m/d/yy".
            convertedFormat = convertedFormat.Contains("yyyy") ? convertedFormat.Replace("yyyy", "yy") : convertedFormat.Replace("yy", "y");
            return convertedFormat;
        }
    }
}
