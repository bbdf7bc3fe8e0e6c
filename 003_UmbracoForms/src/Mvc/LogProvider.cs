/*
 * Sends form logging to LogHelper: debug messages are traced only when tracing is enabled, and
 * errors are logged without an exception.
 */
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;
using Umbraco.Framework.Diagnostics;

namespace Umbraco.Forms.MVC
{
	public class LogProvider : LogProviderType
	{

        public override void Debug(string message)
        {
            LogHelper.TraceIfEnabled<LogProvider>(message);
        }

        public override void Error(string message)
        {
            LogHelper.Error<LogProvider>(message, null);
        }
	}
}
