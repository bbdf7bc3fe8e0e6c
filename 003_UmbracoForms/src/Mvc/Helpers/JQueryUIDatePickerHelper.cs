/*
 * Converts a .NET date format pattern into jQuery UI datepicker syntax; the default pattern is the
 * current thread culture's short date pattern.
 */
using System.Threading;
using System.Web.Mvc;

namespace Umbraco.Forms.MVC.Helpers
{
    public static class JQueryUIDatePickerHelper
    {
        public static string ConvertDateFormat(this HtmlHelper html)
        {
            return html.ConvertDateFormat(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern);
        }

        /// <summary>
        /// Longer tokens are replaced first so shorter ones cannot split them: dddd is handled
        /// before ddd, and only one month rule applies. Example: "dd/MM/yyyy" becomes "dd/mm/yy",
        /// and "M/d/yy" becomes "m/d/y".
        /// </summary>
        public static string ConvertDateFormat(this HtmlHelper html, string format)
        {
            var jqueryUIDatePattern = format;

            // day
            jqueryUIDatePattern = jqueryUIDatePattern.Replace("dddd", "DD"); // long-day
            jqueryUIDatePattern = jqueryUIDatePattern.Replace("ddd", "D"); // short-day

            // month
            if (jqueryUIDatePattern.Contains("MMMM")) // long month
            {
                jqueryUIDatePattern = jqueryUIDatePattern.Replace("MMMM", "MM");
            }
            else if (jqueryUIDatePattern.Contains("MMM"))
            {
                jqueryUIDatePattern = jqueryUIDatePattern.Replace("MMM", "M");
            }
            else if (jqueryUIDatePattern.Contains("MM"))
            {
                jqueryUIDatePattern = jqueryUIDatePattern.Replace("MM", "mm");
            }
            else
            {
                jqueryUIDatePattern = jqueryUIDatePattern.Replace("M", "m");
            }

            // year
            jqueryUIDatePattern = jqueryUIDatePattern.Contains("yyyy")
                ? jqueryUIDatePattern.Replace("yyyy", "yy")
                : jqueryUIDatePattern.Replace("yy", "y");

            return jqueryUIDatePattern;
        }
    }
}
