using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

namespace Umbraco.Courier.Core.Webservices
{
	[GeneratedCode("wsdl", "4.0.30319.1"), DebuggerStepThrough, DesignerCategory("code")]
	public class PackageCompletedEventArgs : AsyncCompletedEventArgs
	{
		private object[] results;
		internal PackageCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
		{
			this.results = results;
		}
		public ProxyItem Result
		{
			get
			{
				base.RaiseExceptionIfNecessary();
				return (ProxyItem)this.results[0];
			}
		}
	}
}
