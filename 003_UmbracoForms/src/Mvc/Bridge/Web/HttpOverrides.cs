/*
 * Wrappers that make an HTTP context report a chosen HTTP method while delegating everything else
 * to the real request: the context wrapper hands out a request wrapper whose HttpMethod returns
 * the stored method.
 */
using System.Web;

namespace Umbraco.Forms.Mvc.Bridge.Web
{
    internal class OverrideHttpMethodHttpRequestWrapper : HttpRequestWrapper
    {
        private readonly string _method = "GET";

        public OverrideHttpMethodHttpRequestWrapper(HttpRequest httpRequest, string method)
            : base(httpRequest)
        {
            _method = method;
        }

        public override string HttpMethod
        {
            get
            {
                return _method;
            }
        }
    }

    internal class OverrideRequestHttpContextWrapper : HttpContextWrapper
    {
        private readonly HttpContext _httpContext;
        private readonly string _method = "GET";

        public OverrideRequestHttpContextWrapper(HttpContext httpContext, string method)
            : base(httpContext)
        {
            _method = method;
            _httpContext = httpContext;
        }

        public override HttpRequestBase Request
        {
            get
            {
                // A new request wrapper is built on each access, each reporting the same fixed
                // method.
                return new OverrideHttpMethodHttpRequestWrapper(_httpContext.Request, _method);
            }
        }
    }
}
