// Stand-in for the CMS host's back office: the legacy page bases (umbraco.BasePages) that the parts' pages and
// dialogs derive from. Not the host itself. Sign-in is not rebuilt: the user is the fixed administrator (id 0).
// The client calls go to the shell's script (umbraco/js/umbracoClient.js).
using System.Web;
using System.Web.UI;
using umbraco.BusinessLogic;

namespace umbraco.BasePages
{
    public class BasePage : Page
    {
        public enum speechBubbleIcon { save, error, success, info, warning }

        private ClientTools _clientTools;

        /// <summary>The back-office calls of this page (tree sync, speech bubbles).</summary>
        public ClientTools ClientTools
        {
            get { return _clientTools ?? (_clientTools = new ClientTools(this)); }
        }

        public void speechBubble(speechBubbleIcon i, string header, string body)
        {
            ClientTools.ShowSpeechBubble(i, header, body);
        }

        /// <summary>The signed-in back-office user: the fixed administrator.</summary>
        public static umbraco.BusinessLogic.User CurrentUser
        {
            get { return umbraco.BusinessLogic.User.GetCurrent(); }
        }
    }

    /// <summary>A back-office page for signed-in users (the fixed administrator is always signed in).</summary>
    public class UmbracoEnsuredPage : BasePage
    {
    }

    /// <summary>Script calls of a page to the back-office shell; each call registers one start-up script.</summary>
    public class ClientTools
    {
        private readonly Page _page;
        private int _count;

        public ClientTools(Page page) { _page = page; }

        public ClientTools SetActiveTreeType(string treeType)
        {
            return Call("setActiveTreeType(" + Js(treeType) + ")");
        }

        public ClientTools SyncTree(string path, bool forceReload)
        {
            return Call("syncTree(" + Js(path) + ", " + (forceReload ? "true" : "false") + ")");
        }

        public ClientTools ShowSpeechBubble(BasePage.speechBubbleIcon i, string header, string body)
        {
            return Call("speechBubble(" + Js(i.ToString()) + ", " + Js(header) + ", " + Js(body) + ")");
        }

        private ClientTools Call(string call)
        {
            var script = "if (top.UmbClientMgr) top.UmbClientMgr." + call + ";";
            if (_page.Form != null)
                _page.ClientScript.RegisterStartupScript(typeof(ClientTools), "call" + _count++, script, true);
            else
                _page.PreRenderComplete += (s, e) => _page.Controls.Add(new LiteralControl("<script type=\"text/javascript\">" + script + "</script>"));
            return this;
        }

        private static string Js(string value)
        {
            return "'" + HttpUtility.JavaScriptStringEncode(value ?? "") + "'";
        }
    }
}
