// Stand-in for the host's ASP.NET Core request access (not the real host), written from its caller,
// 018 Validator: the host of the current System.Web request as an ASP.NET Core HttpContext.
using System;
using Microsoft.AspNetCore.Http;

namespace Umbraco.Cms.Core.Hosting
{
    public class SystemWebHttpContextAccessor : IHttpContextAccessor
    {
        /// <summary>Null outside a request; otherwise a context that carries the request's host and port.</summary>
        public HttpContext HttpContext
        {
            get
            {
                var current = System.Web.HttpContext.Current;
                if (current == null)
                {
                    return null;
                }

                var context = new DefaultHttpContext();
                context.Request.Host = new HostString(current.Request.Url.Host, current.Request.Url.Port);
                return context;
            }
            set => throw new NotSupportedException("The System.Web request cannot be replaced.");
        }
    }
}
