/*
 * Redirects an HTTP response's output into an in-memory string writer from construction until
 * disposal, so whatever is written meanwhile can be read back with GetOutput; Dispose puts the
 * original writer back.
 */
using System;
using System.Web;
using System.IO;

namespace Umbraco.Forms.Mvc.Bridge.Html
{
    public class CaptureContext : IDisposable
    {
        private HttpContextBase Context { get; set; }
        private TextWriter OriginalOutput { get; set; }
        public StringWriter CaptureOutput { get; private set; }

        public CaptureContext(HttpContextBase context)
        {
            CaptureOutput = new StringWriter();
            OriginalOutput = context.Response.Output;
            Context = context;
            
            context.Response.Output = CaptureOutput;
        }

        public string GetOutput()
        {
            return CaptureOutput.GetStringBuilder().ToString();
        }

        public void Dispose()
        {
            Context.Response.Output = OriginalOutput;
            CaptureOutput.Dispose();
        }
    }
}
