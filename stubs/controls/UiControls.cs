// Stand-in for the CMS host's back office: its WebForms controls (umbraco.uicontrols) that the parts' markup and
// pages use. Not the host itself; they render plain HTML with CSS classes.
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace umbraco.uicontrols
{
    /// <summary>A titled page panel; its menu bar (when used) sits above the body.</summary>
    public class UmbracoPanel : Panel
    {
        private ScrollingMenu _menu;

        public string Text { get; set; }
        public bool hasMenu { get; set; }

        public ScrollingMenu Menu
        {
            get
            {
                if (_menu == null) Controls.AddAt(0, _menu = new ScrollingMenu());
                return _menu;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"" + ClientID + "\" class=\"umb-panel\"><h2>" + Text + "</h2>");
            RenderChildren(writer);
            writer.Write("</div>");
        }
    }

    /// <summary>A titled box.</summary>
    public class Pane : Panel
    {
        public string Text { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"" + ClientID + "\" class=\"umb-pane\">" + (string.IsNullOrEmpty(Text) ? "" : "<h3>" + Text + "</h3>"));
            RenderChildren(writer);
            writer.Write("</div>");
        }
    }

    /// <summary>A label (HTML) and its controls.</summary>
    public class PropertyPanel : Panel
    {
        public string Text { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"" + ClientID + "\" class=\"umb-property\"><div class=\"umb-property-label\">" + Text + "</div><div class=\"umb-property-value\">");
            RenderChildren(writer);
            writer.Write("</div></div>");
        }
    }

    /// <summary>A button bar. Controls[0] is the bar's container, made with the menu.</summary>
    public class ScrollingMenu : WebControl
    {
        private readonly Panel _bar = new Panel { CssClass = "umb-menu" };

        public ScrollingMenu() { Controls.Add(_bar); }

        /// <summary>A new button in the bar; it shows its tool tip when it has no image.</summary>
        public ImageButton NewImageButton()
        {
            var button = new MenuImageButton();
            _bar.Controls.Add(button);
            return button;
        }

        public void InsertSplitter()
        {
            _bar.Controls.Add(new LiteralControl("<span class=\"umb-menu-splitter\"> | </span>"));
        }

        protected override void Render(HtmlTextWriter writer) { RenderChildren(writer); }

        private class MenuImageButton : ImageButton
        {
            protected override void OnPreRender(System.EventArgs e)
            {
                base.OnPreRender(e);
                if (string.IsNullOrEmpty(AlternateText)) AlternateText = ToolTip;
            }
        }
    }

    /// <summary>A tab strip with one body per page.</summary>
    public class TabView : WebControl
    {
        public TabPage NewTabPage(string text)
        {
            var page = new TabPage { Text = text, ID = ID + "_tab" + (GetPanels().Count + 1).ToString("00") };
            Controls.Add(page);
            return page;
        }

        public List<TabPage> GetPanels() { return Controls.OfType<TabPage>().ToList(); }

        protected override void Render(HtmlTextWriter writer)
        {
            var pages = GetPanels();
            var ids = "[" + string.Join(",", pages.Select(p => "'" + p.ClientID + "'")) + "]";
            writer.Write("<div id=\"" + ClientID + "\" class=\"umb-tabview\"><ul class=\"umb-tabs\">");
            foreach (var p in pages)
                writer.Write("<li><a href=\"#\" onclick=\"setActiveTab('" + ClientID + "','" + p.ClientID + "'," + ids + ");return false;\">" + HttpUtility.HtmlEncode(p.Text) + "</a></li>");
            writer.Write("</ul>");
            RenderChildren(writer);
            writer.Write("</div><script type=\"text/javascript\">var " + ClientID + "_tabs = " + ids + "; if (!window.setActiveTab) window.setActiveTab = function (viewId, pageId, tabs) {"
                + " for (var i = 0; i < tabs.length; i++) document.getElementById(tabs[i]).style.display = tabs[i] == pageId ? '' : 'none'; };"
                + (pages.Count > 0 ? " setActiveTab('" + ClientID + "','" + pages[0].ClientID + "'," + ids + ");" : "") + "</script>");
        }
    }

    /// <summary>The body of a tab, with an optional button bar.</summary>
    public class TabPage : UmbracoPanel
    {
        public bool HasMenu { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"" + ClientID + "\" class=\"umb-tabpage\">");
            RenderChildren(writer);
            writer.Write("</div>");
        }
    }

    /// <summary>A message box styled by its type.</summary>
    public class Feedback : WebControl
    {
        public enum feedbacktype { notice, error, success }

        public feedbacktype type { get; set; }
        public string Text { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"" + ClientID + "\" class=\"umb-feedback umb-feedback-" + type + "\">" + Text + "</div>");
        }
    }
}
