using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net;
using System.IO;

namespace Umbraco.Forms.UI.Pages
{
    public partial class FeedProxy : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request["url"] != null)
            {
                HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(Request["url"]);
                myRequest.Method = "GET";
                HttpWebResponse response = (HttpWebResponse)myRequest.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string result = sr.ReadToEnd();
                response.Close();
                
                Response.Clear();
                Response.ContentType = "text/xml";
                Response.Write(result);
            }
        }
    }
}
