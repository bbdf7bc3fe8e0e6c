/*
 * Event data carrying a form, the local time the args were created, and the current web request
 * context if there is one.
 */
using System;
using System.Web;

using Umbraco.Forms.Core;

namespace Umbraco.Forms.Mvc
{
    public class FormViewEventArgs : EventArgs
    {
        public FormViewEventArgs(Form form)
        {
	        Started = DateTime.Now;
	        Form = form;
	        Context = null;
	        // Outside a web request, Context stays null.
	        if (HttpContext.Current != null)
	        {
		        Context = HttpContext.Current;
	        }
        }

        public HttpContext Context { get; set; }

        public Form Form { get; set; }

        public DateTime Started { get; set; }

    }
}
