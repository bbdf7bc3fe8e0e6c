/*
 * Client proxy for a remote SOAP operation named "Package", which takes an item identifier plus a
 * user name and password and returns a ProxyItem. Callers choose one of three styles: the blocking
 * Package call, the BeginPackage/EndPackage pair, or PackageAsync, which reports back through the
 * PackageCompleted event. For the event style, one completion delegate is created lazily and
 * shared by every later call, and OnPackageOperationCompleted turns the raw result into
 * PackageCompletedEventArgs.
 */
namespace Umbraco.Courier.Core.Webservices
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1"), global::System.Diagnostics.DebuggerStepThroughAttribute(), global::System.ComponentModel.DesignerCategoryAttribute("code"), global::System.Web.Services.WebServiceBindingAttribute(Name="PackagerSoap", Namespace="http://tempuri.org/")]
	public class RemotePackager : global::System.Web.Services.Protocols.SoapHttpClientProtocol
	{
		
		/// <summary>
		/// Stays null until the first PackageAsync call, then holds a delegate to
		/// OnPackageOperationCompleted that is reused for later calls.
		/// </summary>
		private global::System.Threading.SendOrPostCallback PackageOperationCompleted;

		
		/// <summary>
		/// Backing delegate for PackageCompleted; it is null while nobody is subscribed, which
		/// OnPackageOperationCompleted checks.
		/// </summary>
		private global::Umbraco.Courier.Core.Webservices.PackageCompletedEventHandler packageCompleted;

		public RemotePackager(string url)
		{
			// Every call style posts to this endpoint.
			base.Url = url;
		}
		
		public event global::Umbraco.Courier.Core.Webservices.PackageCompletedEventHandler PackageCompleted
		{
			add
			{
				global::Umbraco.Courier.Core.Webservices.PackageCompletedEventHandler packageCompletedEventHandler = this.packageCompleted;
				global::Umbraco.Courier.Core.Webservices.PackageCompletedEventHandler packageCompletedEventHandler2;
				// Snapshot, combine, then CompareExchange stores the new delegate only if the
				// field still equals the snapshot; if another thread changed it first, the
				// returned value differs and the loop retries, so no subscription is lost.
				do
				{
					packageCompletedEventHandler2 = packageCompletedEventHandler;
					global::Umbraco.Courier.Core.Webservices.PackageCompletedEventHandler handler = (global::Umbraco.Courier.Core.Webservices.PackageCompletedEventHandler)global::System.Delegate.Combine(packageCompletedEventHandler2, value);
					packageCompletedEventHandler = global::System.Threading.Interlocked.CompareExchange<global::Umbraco.Courier.Core.Webservices.PackageCompletedEventHandler>(ref this.packageCompleted, handler, packageCompletedEventHandler2);
				}
				while (packageCompletedEventHandler != packageCompletedEventHandler2);
			}
			remove
			{
				global::Umbraco.Courier.Core.Webservices.PackageCompletedEventHandler packageCompletedEventHandler = this.packageCompleted;
				global::Umbraco.Courier.Core.Webservices.PackageCompletedEventHandler packageCompletedEventHandler2;
				// Same retry loop as add, using Delegate.Remove instead of Combine.
				do
				{
					packageCompletedEventHandler2 = packageCompletedEventHandler;
					global::Umbraco.Courier.Core.Webservices.PackageCompletedEventHandler value2 = (global::Umbraco.Courier.Core.Webservices.PackageCompletedEventHandler)global::System.Delegate.Remove(packageCompletedEventHandler2, value);
					packageCompletedEventHandler = global::System.Threading.Interlocked.CompareExchange<global::Umbraco.Courier.Core.Webservices.PackageCompletedEventHandler>(ref this.packageCompleted, value2, packageCompletedEventHandler2);
				}
				while (packageCompletedEventHandler != packageCompletedEventHandler2);
			}
		}
		
		public global::System.IAsyncResult BeginPackage(global::Umbraco.Courier.Core.Webservices.ItemIdentifier itemId, string user, string password, global::System.AsyncCallback callback, object asyncState)
		{
			// The argument order itemId, user, password must match the remote operation's
			// parameters.
			return base.BeginInvoke("Package", new object[]
			{
				itemId, 
				user, 
				password
			}, callback, asyncState);
		}
		
		public new void CancelAsync(object userState)
		{
			base.CancelAsync(userState);
		}
		
		public global::Umbraco.Courier.Core.Webservices.ProxyItem EndPackage(global::System.IAsyncResult asyncResult)
		{
			// The IAsyncResult must be the one returned by BeginPackage; element 0 of the response
			// holds the ProxyItem.
			object[] array = base.EndInvoke(asyncResult);
			return (global::Umbraco.Courier.Core.Webservices.ProxyItem)array[0];
		}

		[global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Package", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public global::Umbraco.Courier.Core.Webservices.ProxyItem Package(global::Umbraco.Courier.Core.Webservices.ItemIdentifier itemId, string user, string password)
		{
			// Blocks until the server replies or the call throws.
			object[] array = base.Invoke("Package", new object[]
			{
				itemId, 
				user, 
				password
			});
			return (global::Umbraco.Courier.Core.Webservices.ProxyItem)array[0];
		}
		
		public void PackageAsync(global::Umbraco.Courier.Core.Webservices.ItemIdentifier itemId, string user, string password)
		{
			// Passes a null userState, so this call cannot be told apart from other pending calls
			// in CancelAsync or the event.
			this.PackageAsync(itemId, user, password, null);
		}
		
		public void PackageAsync(global::Umbraco.Courier.Core.Webservices.ItemIdentifier itemId, string user, string password, object userState)
		{
			if (this.PackageOperationCompleted == null)
			{
				this.PackageOperationCompleted = new global::System.Threading.SendOrPostCallback(this.OnPackageOperationCompleted);
			}
			// userState identifies this call to CancelAsync and comes back in the event arguments.
			base.InvokeAsync("Package", new object[]
			{
				itemId, 
				user, 
				password
			}, this.PackageOperationCompleted, userState);
		}
		
		private void OnPackageOperationCompleted(object arg)
		{
			// With no subscribers the result is dropped.
			if (this.packageCompleted != null)
			{
				global::System.Web.Services.Protocols.InvokeCompletedEventArgs invokeCompletedEventArgs = (global::System.Web.Services.Protocols.InvokeCompletedEventArgs)arg;
				// Result on these args calls RaiseExceptionIfNecessary, so a handler that reads it
				// after an error or cancellation gets an exception instead of a ProxyItem.
				this.packageCompleted(this, new global::Umbraco.Courier.Core.Webservices.PackageCompletedEventArgs(invokeCompletedEventArgs.Results, invokeCompletedEventArgs.Error, invokeCompletedEventArgs.Cancelled, invokeCompletedEventArgs.UserState));
			}
		}
	}
}
