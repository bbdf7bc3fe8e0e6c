/*
 * Razor view base that copies the UmbracoNode and UmbracoParameter view-data entries into Node and
 * Parameter whenever view data is assigned, leaving either unchanged when its key is missing;
 * Execute renders nothing.
 */
using System.Web.Mvc;

namespace Umbraco.Forms.Mvc.Bridge
{
    public class MvcBridgeView<TModel> : WebViewPage<TModel>, IMvcBridgeView
    {
        public object Node { get; set; }
        public object Parameter { get; set; }

        protected override void SetViewData(ViewDataDictionary viewData)
        {
            base.SetViewData(viewData);

            if (viewData.ContainsKey("UmbracoNode"))
            {
                Node = viewData["UmbracoNode"];
            }
            if (viewData.ContainsKey("UmbracoParameter"))
            {
                Parameter = viewData["UmbracoParameter"];
            }
        }
        public override void Execute() { }
    }
}
