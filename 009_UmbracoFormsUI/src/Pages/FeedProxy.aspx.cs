/*
 * Fetches a remote feed named by the url request value and writes its body back as XML. Page_Load
 * answers 400 unless the address is absolute http or https and IsInternalAddress rejects none of
 * the host's resolved addresses.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net;
using System.IO;

namespace Umbraco.Forms.UI.Pages
{
    public partial class FeedProxy : umbraco.BasePages.UmbracoEnsuredPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request["url"] != null)
            {
                // Only web feeds outside this machine and its local networks are fetched.
                Uri feedUri;
                if (!Uri.TryCreate(Request["url"], UriKind.Absolute, out feedUri)
                    || (feedUri.Scheme != Uri.UriSchemeHttp && feedUri.Scheme != Uri.UriSchemeHttps)
                    || Array.Exists(Dns.GetHostAddresses(feedUri.DnsSafeHost), IsInternalAddress))
                {
                    Response.Clear();
                    Response.StatusCode = 400;
                    return;
                }
                HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(feedUri);
                myRequest.Method = "GET";
                // Redirects are not followed, so the fetch stays on the host whose addresses were
                // checked above.
                myRequest.AllowAutoRedirect = false;
                HttpWebResponse response = (HttpWebResponse)myRequest.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string result = sr.ReadToEnd();
                response.Close();
                
                Response.Clear();
                Response.ContentType = "text/xml";
                Response.Write(result);
            }
        }

        private static bool IsInternalAddress(IPAddress address)
        {
            // Unwraps IPv4-mapped IPv6 addresses so the four-byte ranges below apply to them.
            if (address.IsIPv4MappedToIPv6)
                address = address.MapToIPv4();
            var bytes = address.GetAddressBytes();
            // Sixteen bytes means IPv6; a first byte masked with 0xfe equal to 0xfc covers
            // fc00::/7.
            if (bytes.Length == 16)
                return IPAddress.IsLoopback(address) || address.IsIPv6LinkLocal || address.IsIPv6SiteLocal
                    || address.Equals(IPAddress.IPv6Any) || (bytes[0] & 0xfe) == 0xfc;
            return bytes[0] == 0 || bytes[0] == 10 || bytes[0] == 127
                || (bytes[0] == 169 && bytes[1] == 254)
                || (bytes[0] == 172 && (bytes[1] & 0xf0) == 16)
                || (bytes[0] == 192 && bytes[1] == 168)
                || (bytes[0] == 100 && (bytes[1] & 0xc0) == 64);
        }
    }
}
