/*
 * Event data for a form view that captures the form, the local time the args were created and the
 * current HttpContext.
 */
using System;
using System.Web;

namespace Umbraco.Forms.Mvc
{
    public class FormViewEventArgs : EventArgs
    {
        private System.Web.HttpContext _context;
        private Core.Form _form;
        private DateTime _started;

        public FormViewEventArgs(Core.Form form)
        {
            this.Started = DateTime.Now;
            this.Form = form;
            this.Context = null;
            // Context stays null when no request is active, as happens outside the ASP.NET
            // pipeline.
            if (HttpContext.Current != null)
            {
                this.Context = HttpContext.Current;
            }
        }

        public HttpContext Context
        {
            get { return _context; }
            set { _context = value; }
        }

        public Core.Form Form
        {
            get { return _form; }
            set { _form = value; }
        }

        public DateTime Started
        {
            get { return _started; }
            set { _started = value; }
        }
    }
}
