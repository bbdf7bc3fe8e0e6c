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

            var request = HttpWebRequest.Create(feedUri);
            request.Method = "GET";

            var response = (HttpWebResponse)request.GetResponse();
            var readStream = new StreamReader(response.GetResponseStream());
            string result = readStream.ReadToEnd();
            response.Close();
             
            return new ContentResult{ ContentType = "text/xml", Content = result, ContentEncoding = Encoding.UTF8};
        }
    }
}
