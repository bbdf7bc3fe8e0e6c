/*
 * A test web method that logs the three given strings joined by spaces at debug level and always
 * returns the same constant text.
 */
using System.Web;
using System.Web.Services;
using Umbraco.Forms.Data;

namespace Umbraco.Forms.UI.Webservices {
    /// <summary>
    /// Summary description for test
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class test : System.Web.Services.WebService {
        [WebMethod]
        public string HelloWorld(string name, string email, string date) {
            // date is already a string, so ToString returns it unchanged.
            LogHelper.Debug(name + " " + email + " " + date.ToString());
            return "meh";
        }
    }
}
