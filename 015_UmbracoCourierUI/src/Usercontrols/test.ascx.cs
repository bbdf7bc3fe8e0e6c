/*
 * Writes, for each item persistence provider, its name as a heading and each ItemCrudProviders
 * entry as a "key - value" paragraph, directly into the response.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Serialization;
using Umbraco.Courier.Core.Storage;

namespace Umbraco.Courier.UI.Usercontrols
{
    public class test : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The context is disposed after the loop, so the providers are only enumerated inside
            // it.
            using (var context = new ExecutionContext())
            {
                foreach (var p in ItemPersistenceProviderCollection.Instance.GetProviders(context))
                {
                    Response.Write("<h1>" + p.Name + "</h1>");
                    foreach (var pp in p.ItemCrudProviders)
                    {
                        Response.Write("<p>" + pp.Key + " - " + pp.Value + "</p>");
                    }
                }
            }
        }
    }
}
