/*
 * Translates a .NET date pattern, by default the current thread culture's short date pattern, into
 * the format string used by the jQuery UI datepicker.
 */
using System.Linq;
using System.Web.Mvc;
using System.Threading;
using System;

namespace Umbraco.Forms.MVC.Extensions
{
	public static class JQueryUIDatePickerHelper
	{
		public static string ConvertDateFormat(this HtmlHelper html)
		{
			return ConvertDateFormat(html, Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern);
		}

		public static string ConvertDateFormat(this HtmlHelper html, string format)
		{
			var output = format;
		
			// dddd is replaced before ddd so a full day name is not matched by halves. Only the
			// longest month token present is converted; for example, dd/MM/yyyy becomes dd/mm/yy.
			output = output.Replace("dddd", "DD");
			output = output.Replace("ddd", "D");
			
			if(output.Contains("MMMM"))
			{
				output = output.Replace("MMMM", "MM");
			}
			else if(output.Contains("MMM"))
			{
				output = output.Replace("MMM", "M");
			}
			else if(output.Contains("MM"))
			{
				output = output.Replace("MM", "mm");
			}
			else
			{
				output = output.Replace("M", "m");
			}
			output = output.Contains("yyyy") ? output.Replace("yyyy", "yy") : output.Replace("yy", "y");

			return output;
		}
	}
}
