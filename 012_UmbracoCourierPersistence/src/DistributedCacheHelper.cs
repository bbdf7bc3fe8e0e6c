using System;
using System.IO;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using Umbraco.Core;
using Umbraco.Core.Sync;
using Umbraco.Web;

namespace Umbraco.Courier.Persistence
{
	/// <summary>
	/// Some private helpers used for a few workarounds with very large flushes
	/// </summary>
	internal class DistributedCacheHelper : IDisposable
	{
		private readonly Action<string> _logInfo;
		private readonly Action<string, Exception> _logError; 
		private readonly UmbracoContext _umbracoContext;
		private readonly IServerMessenger _messenger;

		/// <summary>
		/// Constructor used for logging
		/// </summary>
		/// <param name="logInfo"></param>
		/// <param name="logError"></param>
		public DistributedCacheHelper(Action<string> logInfo, Action<string, Exception> logError)
		{
			if (logInfo == null) throw new ArgumentNullException("logInfo");
			if (logError == null) throw new ArgumentNullException("logError");
			_logInfo = logInfo;
			_logError = logError;

			//When there is no HttpContext, create a temporary one with an UmbracoContext so that
			// distributed calls can be batched by the web messenger.
			if (HttpContext.Current == null)
			{
				var msg = GetBatchedWebMessenger();
				if (msg != null)
				{
					logInfo(string.Format("Batched web messenger detected: {0}, creating UmbracoContext workaround for batching distributed calls", msg.GetType()));
					
					// _messenger is kept even when context setup fails, but with _umbracoContext
					// null, Dispose never flushes it.
					_messenger = msg;

					try
					{
						var ctx = new HttpContext(new SimpleWorkerRequest("temp.aspx", "", new StringWriter()));
						var ctxwrap = new HttpContextWrapper(ctx);
						
						_umbracoContext = UmbracoContext.EnsureContext(ctxwrap, ApplicationContext.Current, new Umbraco.Web.Security.WebSecurity(ctxwrap, ApplicationContext.Current), true);
						// HttpContext.Current is set only after EnsureContext succeeds, so a
						// failure leaves no half-built context in place.
						HttpContext.Current = ctx;
					}
					catch (Exception ex)
					{
						logError("Could not set UmbracoContext/HttpContext", ex);
						// Clears any context the try block managed to install, so nothing is left
						// behind for later callers on this thread.
						if (HttpContext.Current != null)
							HttpContext.Current = null;
						_umbracoContext = null;
					}
				}
			}
		}
		
		/// <summary>
		/// Tries to return the internal BatchedServerMessenger from the resolver which will be in use if the user is using the distributed cache web service
		/// </summary>
		/// <returns></returns>
		private IServerMessenger GetBatchedWebMessenger()
		{
			try
			{
				var currentMessenger = ServerMessengerResolver.Current.Messenger;
				var currentMessengerType = currentMessenger.GetType();
				
				_logInfo("Current IServerMessenger type = " + currentMessengerType);
				
				//loosely check it since there's not direct reference to this class
				var batchedType = BuildManager.GetType("Umbraco.Web.BatchedServerMessenger", false);
				if (batchedType != null)
				{
					if (currentMessengerType == batchedType)
						return currentMessenger;
				}
				else
				{
					var batchedType2 = BuildManager.GetType("Umbraco.Web.BatchedWebServiceServerMessenger", false);
					if (batchedType2 != null)
					{
						if (currentMessengerType == batchedType2)
							return currentMessenger;
					}
				}
				// Any other messenger type returns null, so no temporary context is created and
				// nothing is batched.
				return null;
			}
			catch (Exception ex)
			{
				// Failures are logged and treated as no batched messenger, so construction never
				// throws from here.
				_logError("Could not get current server messenger", ex);
				return null;
			}
		}

		private void FlushBatchedWebMessenger()
		{
			if (_messenger == null) return;

			try
			{
				var batchedType = BuildManager.GetType("Umbraco.Web.BatchedServerMessenger", false);
				if (batchedType != null)
				{
					// The messenger's end-of-request handler is called directly, because a
					// temporary context has no real request end to trigger it; without this call
					// the queued notifications would never be sent.
					// The handler is an instance method of the messenger; passing the Type
					// looked it up on System.RuntimeType, so the batch was never flushed.
					UmbracoReflectionHelper.CallMethod(_messenger, "UmbracoModule_EndRequest", new object[] { this, new EventArgs() });
					_logInfo(_messenger.GetType() + " batch flushed");
				}
				else
				{
					var batchedType2 = BuildManager.GetType("Umbraco.Web.BatchedWebServiceServerMessenger", false);
					if (batchedType2 != null)
					{
						UmbracoReflectionHelper.CallMethod(_messenger, "UmbracoModule_EndRequest", new object[] { this, new EventArgs() });
						_logInfo(_messenger.GetType() + " batch flushed");
					}
				}
			}
			catch (Exception ex)
			{
				// Flush errors are logged and swallowed so that Dispose completes.
				_logError("An error occurred flushing messenger batch", ex);
			}
		}

		public void Dispose()
		{
			// Only a helper that set up its own temporary context gets cleanup and a flush here;
			// when a real request was active or setup failed, _umbracoContext is null and Dispose
			// does nothing.
			if (_umbracoContext != null)
			{
				// need to flush the batched server messenger if it's enabled, while the
				// temporary context that holds the batch is still in place
				FlushBatchedWebMessenger();

				//reset the http context back to null
				HttpContext.Current = null;

				//dispose of the umbraco context
				try
				{
					_umbracoContext.Dispose();
				}
				catch (Exception ex)
				{
					_logError("An error occurred disposing UmbracoContext", ex);
				}
			}
		}
	}
}
