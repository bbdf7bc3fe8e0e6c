/*
 * Tests the UmbracoSite data source against a local HTTP server that answers the remote document
 * service's SOAP calls. The constructor picks a free port, starts an HttpListener on it and runs a
 * background thread that answers each request according to its SOAPAction header. Dispose stops
 * the listener, which ends that thread. Site builds a source pointed at the server, varying only
 * the password and the document type.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Umbraco.Forms.Core.Providers.DatasourceTypes;
using Xunit;

[Collection("providers")]
public class RemoteSiteDataSourceTests : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    private readonly string _url;

    /// <summary>A loopback stand-in of the remote site's document web service: web services on, the user
    /// "editor"/"secret" authenticates, under node 10 one document of type 1045 with a property "email".</summary>
    public RemoteSiteDataSourceTests()
    {
        // Port 0 lets the system choose a free port, which is released again so the HttpListener
        // can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _url = "http://127.0.0.1:" + port + "/umbraco/webservices/api/DocumentService.asmx";
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // GetContext throws once Dispose stops the listener; returning ends the thread.
            try { context = _listener.GetContext(); } catch (Exception) { return; }
            // The last path segment of the quoted SOAPAction, for example "a/b/readList" gives
            // "readList".
            var action = context.Request.Headers["SOAPAction"].Trim('"').Split('/').Last();
            string request;
            using (var reader = new StreamReader(context.Request.InputStream)) request = reader.ReadToEnd();
            string result;
            // WebservicesEnabled is always true; UserAuthenticates gives a lowercase "true" only
            // for "editor"/"secret"; readList returns one document only for parent id 10.
            if (action == "WebservicesEnabled") result = "true";
            else if (action == "UserAuthenticates") result = (request.Contains("<username>editor</username>") && request.Contains("<password>secret</password>")).ToString().ToLower();
            else if (action == "readList") result = request.Contains("<parentid>10</parentid>")
                ? "<documentCarrier><Id>11</Id><Name>Sample</Name><DocumentProperties><documentProperty><Key>email</Key></documentProperty></DocumentProperties><DocumentTypeID>1045</DocumentTypeID></documentCarrier>"
                : "";
            else result = "";
            // The result is wrapped in "<actionResponse><actionResult>" inside a SOAP envelope.
            var body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                "<" + action + "Response xmlns=\"http://umbraco.org/webservices/\"><" + action + "Result>" + result + "</" + action + "Result></" + action + "Response></soap:Body></soap:Envelope>");
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    public void Dispose() { _listener.Stop(); }

    private UmbracoSite Site(string password, string documentType)
    {
        return new UmbracoSite { ServiceUrl = _url, UserName = "editor", Password = password, RootNode = "10", DocumentType = documentType };
    }

    [Fact]
    public void FieldListAndSettingsCheckComeFromTheRemoteSitesDocuments()
    {
        // The field list is "_defaultName" followed by the property keys of the remote documents
        // of the chosen type.
        Assert.Equal(new object[] { "_defaultName", "email" }, Site("secret", "1045").GetAvailableFields().Keys.ToArray());
        // With the right password and an existing document type, the settings check reports
        // nothing.
        Assert.Empty(Site("secret", "1045").ValidateSettings());
    }

    [Fact]
    public void SettingsCheckReportsMissingSettingsAWrongPasswordAndAMissingDocumentType()
    {
        // An empty source reports five setting problems.
        Assert.Equal(5, new UmbracoSite().ValidateSettings().Count);
        Assert.Contains(Site("wrong", "1045").ValidateSettings(), e => e.Message.Contains("cannot access"));
        // Type 2000 has no document under node 10.
        Assert.Contains(Site("secret", "2000").ValidateSettings(), e => e.Message.Contains("needs to contain atleast one record"));
    }
}
