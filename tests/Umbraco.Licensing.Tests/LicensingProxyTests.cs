/*
 * Runs the SOAP client proxy against a one-shot HttpListener on loopback. The responder captures
 * the SOAPAction header and the request body, then answers with a canned ListLicensesResponse
 * envelope. The test then checks both what was sent and how the reply was parsed into License
 * objects.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Umbraco.Licensing.Webservices;
using Xunit;

namespace Umbraco.Licensing.Tests
{
    public class LicensingProxyTests
    {
        [Fact]
        public async Task ListLicenses_SendsTheOperationAndReadsTheLicences()
        {
            // A loopback responder in place of the licence shop, on a free port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            // Binding a TcpListener to port 0 lets the operating system pick a free port, which is
            // read and released so HttpListener can take it.
            probe.Start();
            var root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            string action = null, request = null;
            var responder = Task.Run(() =>
            {
                // GetContext blocks until the proxy's request arrives, and the responder serves
                // that one call only.
                var context = listener.GetContext();
                action = context.Request.Headers["SOAPAction"];
                request = new StreamReader(context.Request.InputStream).ReadToEnd();
                // ConfigXML carries escaped markup, which must come back unescaped in
                // License.Configuration.
                var body = Encoding.UTF8.GetBytes(
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                    "<ListLicensesResponse xmlns=\"http://umbraco.org/\"><ListLicensesResult><License><Id>7</Id><Configured>true</Configured>" +
                    "<ConfigXML>&lt;config/&gt;</ConfigXML></License></ListLicensesResult></ListLicensesResponse></soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });

            License[] licenses;
            using (var proxy = new Licensing.Webservices.Licensing { Url = root + "webservices/licensing.asmx" })
            {
                licenses = proxy.ListLicenses("user", "secret", "umbracoCourier");
            }
            // Awaiting the responder before the asserts makes sure action and request are set, and
            // rethrows any failure from the responder task.
            await responder;
            listener.Stop();

            Assert.Equal("\"http://umbraco.org/ListLicenses\"", action);
            Assert.Contains("<productId>umbracoCourier</productId>", request);
            Assert.Single(licenses);
            Assert.Equal(7, licenses[0].Id);
            Assert.True(licenses[0].Configured);
            Assert.Equal("<config/>", licenses[0].Configuration);
        }
    }
}
