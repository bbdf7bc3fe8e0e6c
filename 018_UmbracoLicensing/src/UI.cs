using System.Collections;
using System.Web.UI;

namespace Umbraco.Licensing
{
    /// <summary>
    /// Page helpers for licensed add-ons.
    /// </summary>
    public static class UI
    {
        /// <summary>
        /// When the validator is in trial, inserts the given HTML in a warning box at the top of the page:
        /// in every tab of TabView1, else in the control "panel" (or "Panel1"), else in the form (or the page).
        /// </summary>
        public static void InjectTrialMessage(Validator validator, string messageHtml, Page page)
        {
            if (!validator.IsTrial())
            {
                return;
            }

            var message = string.Format("<div class=\"alert alert-warn\">{0}</div>", messageHtml);
            var tabView = FindControlRecursive(page, "TabView1");
            if (tabView != null)
            {
                // The host's TabView lists its tabs through GetPanels(); its child controls otherwise.
                var tabs = tabView.GetType().GetMethod("GetPanels")?.Invoke(tabView, null) as IEnumerable ?? tabView.Controls;
                foreach (Control tab in tabs)
                {
                    tab.Controls.AddAt(0, new LiteralControl(message));
                }
                return;
            }

            Control target = FindControlRecursive(page, "panel") ?? FindControlRecursive(page, "Panel1") ?? (Control)page.Form ?? page;
            target.Controls.AddAt(0, new LiteralControl(message));
        }

        private static Control FindControlRecursive(Control root, string id)
        {
            if (root.ID == id)
            {
                return root;
            }

            foreach (Control child in root.Controls)
            {
                var found = FindControlRecursive(child, id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
