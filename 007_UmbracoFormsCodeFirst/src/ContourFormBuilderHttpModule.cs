/*
 * Attaches a BeginRequest handler that calls UmbracoManager.SynchronizeIfNotSynchronized at the
 * start of every request; Dispose has nothing to release.
 */
using System;
using System.Web;

namespace Umbraco.Forms.CodeFirst
{
    internal class ContourFormBuilderHttpModule : IHttpModule
    {
        public void Dispose()
        {
        }

        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
        }

        private void context_BeginRequest(object sender, EventArgs e)
        {
            UmbracoManager.SynchronizeIfNotSynchronized();
        }
    }
}
