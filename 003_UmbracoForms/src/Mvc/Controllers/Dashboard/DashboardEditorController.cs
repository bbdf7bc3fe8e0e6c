/*
 * Fetches dashboard feeds on the server's side. FeedProxy accepts an absolute URL and refuses any
 * scheme other than http or https. It resolves the host and refuses the URL if any of its
 * addresses is loopback, link-local, private or otherwise internal. It then fetches the feed with
 * a single GET and returns the body as XML text. IsInternalAddress classifies both IPv4 and IPv6
 * addresses, and it judges an IPv4-mapped IPv6 address by its embedded IPv4 part.
 */
namespace Umbraco.Forms.MVC.Controllers.Dashboard {
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Web.Mvc;
    using Umbraco.Cms.Web.Editors;
    using Umbraco.Forms.Core;
    using Umbraco.Forms.MVC.Models;


    /// <summary>
    /// The dashboard editor controller.
    /// </summary>
    [Editor(Umbraco.Forms.MVC.Config.DashboardEditorControllerId)]
    public class DashboardEditorController : StandardEditorController
    {
        public DashboardEditorController(Umbraco.Cms.Web.Context.IBackOfficeRequestContext requestContext)
            : base(requestContext) {

        }


        public ContentResult FeedProxy(string url) {

            Uri feedUri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out feedUri)
                || (feedUri.Scheme != Uri.UriSchemeHttp && feedUri.Scheme != Uri.UriSchemeHttps)) {
                throw new ArgumentException("Only http and https feed addresses are supported.", "url");
            }

            // Every resolved address is checked, and a single internal address is enough to reject
            // the whole URL.
            foreach (var address in Dns.GetHostAddresses(feedUri.DnsSafeHost)) {
                if (IsInternalAddress(address)) {
                    throw new ArgumentException("Feed addresses on local or private networks are not supported.", "url");
                }
            }

            var request = HttpWebRequest.Create(feedUri);
            // Redirects are not followed, so the request cannot end at a host that the address
            // check above never saw.
            request.Method = "GET";
            ((HttpWebRequest)request).AllowAutoRedirect = false;

            var response = (HttpWebResponse)request.GetResponse();
            var readStream = new StreamReader(response.GetResponseStream());
            string result = readStream.ReadToEnd();
            response.Close();
             
            // The body is labelled as UTF-8 XML, whatever content type the remote server sent.
            return new ContentResult{ ContentType = "text/xml", Content = result, ContentEncoding = Encoding.UTF8};
        }

        private static bool IsInternalAddress(IPAddress address) {
            if (IPAddress.IsLoopback(address) || address.IsIPv6LinkLocal || address.IsIPv6SiteLocal) {
                return true;
            }
            var bytes = address.GetAddressBytes();
            if (bytes.Length == 16) {
                // Detects the IPv4-mapped form ::ffff:a.b.c.d, in which bytes 0–9 are zero and
                // bytes 10–11 are 0xff.
                bool mapped = bytes[10] == 0xff && bytes[11] == 0xff;
                for (int i = 0; i < 10 && mapped; i++) {
                    mapped = bytes[i] == 0;
                }
                if (!mapped) {
                    bool unspecified = true;
                    foreach (var b in bytes) {
                        unspecified = unspecified && b == 0;
                    }
                    // A native IPv6 address counts as internal if it is all zeros (::) or lies in
                    // fc00::/7. Masking off the low bit of the first byte leaves 0xfc for both fc
                    // and fd.
                    return unspecified || (bytes[0] & 0xfe) == 0xfc;
                }
                bytes = new byte[] { bytes[12], bytes[13], bytes[14], bytes[15] };
            }
            // Covers 0/8, 10/8, 127/8, 169.254/16, 172.16/12 and 192.168/16. For 172.16/12, the
            // mask 0xf0 yields 16 for second bytes 16–31, so 172.20 matches and 172.32 does not.
            // It also covers 100.64/10, where the mask 0xc0 yields 64 for second bytes 64–127.
            return bytes[0] == 0 || bytes[0] == 10 || bytes[0] == 127
                || (bytes[0] == 169 && bytes[1] == 254)
                || (bytes[0] == 172 && (bytes[1] & 0xf0) == 16)
                || (bytes[0] == 192 && bytes[1] == 168)
                || (bytes[0] == 100 && (bytes[1] & 0xc0) == 64);
        }
    }
}
