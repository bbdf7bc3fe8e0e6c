using System;
using System.Net;
using umbraco.BasePages;

namespace Umbraco.Courier.UI.Pages
{
    public class feedproxy : UmbracoEnsuredPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request["url"] != null)
            {
                Uri feedUri;
                if (!Uri.TryCreate(Request["url"], UriKind.Absolute, out feedUri)
                    || (feedUri.Scheme != Uri.UriSchemeHttp && feedUri.Scheme != Uri.UriSchemeHttps))
                {
                    Response.Clear();
                    Response.StatusCode = 400;
                    return;
                }

                HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(feedUri);
                httpWReq.Method = "GET";

                HttpWebResponse response = (HttpWebResponse)httpWReq.GetResponse();
                System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream());
                string result = sr.ReadToEnd();
                response.Close();

                Response.Clear();
                Response.ContentType = "text/xml";
                Response.Write(result);
            }

        }
    }
}
