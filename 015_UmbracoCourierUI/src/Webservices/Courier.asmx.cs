/*
 * Two script-callable web methods map a tree type alias from the UI onto a Courier task provider.
 * Each one opens an execution context, fetches the registered task providers, and picks the first
 * whose tree alias or tree node type alias matches the given type. GetItemId asks that provider to
 * build an item identifier from a node id. GetProviderId returns the provider's item provider id
 * as text. Both return an empty string when no provider matches.
 */
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using Umbraco.Courier.Core;
using Umbraco.Courier.UI.CourierTasks;

namespace Umbraco.Courier.UI.Webservices
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class Courier : System.Web.Services.WebService
    {
        [WebMethod]
        [ScriptMethod]
        public string GetItemId(string treeType, string nodeId)
        {
            // The context only lives for the provider lookup and is disposed before the result is
            // returned.
            using (ExecutionContext context = new ExecutionContext())
            {
                var taskProviders = CourierTasks.TaskProviderCollection.Instance.GetProviders(context);
                // The first match on either alias wins, so the order of the provider list decides
                // the result when several providers share an alias.
                var provider =
                    taskProviders.FirstOrDefault(
                        x => x.TreeAlias == treeType || x.TreeNodeTypeAlias == treeType);
                if (provider != null)
                {
                    return provider.GetItemIdentifier(nodeId);
                }
                // An empty string, not null, is the no-match signal to script callers.
                return string.Empty;
            }
        }

        [WebMethod]
        [ScriptMethod]
        public string GetProviderId(string treeType)
        {
            using (ExecutionContext context = new ExecutionContext())
            {
                var taskProviders = CourierTasks.TaskProviderCollection.Instance.GetProviders(context);
                // A provider matching on both aliases is preferred over one matching on just one;
                // for example, a type equal only to one provider's tree alias is picked up by the
                // fallback below.
                var provider =
                    taskProviders.FirstOrDefault(
                        x => (x.TreeNodeTypeAlias == treeType && x.TreeAlias == treeType));
                if (provider == null)
                {
                    provider =
                        taskProviders.FirstOrDefault(
                            x => x.TreeNodeTypeAlias == treeType || x.TreeAlias == treeType);
                }
                if (provider != null)
                {
                    return provider.ItemProviderId.ToString();
                }
                return string.Empty;
            }
        }
    }
}
