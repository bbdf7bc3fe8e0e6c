/*
 * A server control for choosing content either by node id, filled in through the back office's
 * tree-picker dialog, or by an XPath expression. Value decides between the two boxes. The getter
 * prefers a non-empty node id. The setter puts numeric text in the id box and anything else in the
 * XPath box, clearing the other one.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Umbraco.Forms.Core.Controls
{
    /// <summary>A node id box with the host's content-picker dialog link and, when ShowXPath, an XPath box;
    /// Value is the node id, else the XPath.</summary>
    public class ContentPickerWithXpathOption : WebControl, INamingContainer
    {
        private readonly TextBox _nodeId = new TextBox { ID = "nodeId", CssClass = "guiInputText" };
        private readonly TextBox _xpath = new TextBox { ID = "xpath", CssClass = "guiInputText guiInputStandardSize" };

        public bool ShowXPath { get; set; }

        public string Value
        {
            // EnsureChildControls runs CreateChildControls first so both boxes are in the control
            // tree before they are read or written.
            get { EnsureChildControls(); return string.IsNullOrEmpty(_nodeId.Text) ? _xpath.Text : _nodeId.Text; }
            set
            {
                EnsureChildControls();
                int id;
                if (int.TryParse(value, out id)) { _nodeId.Text = value; _xpath.Text = ""; }
                else { _nodeId.Text = ""; _xpath.Text = value ?? ""; }
            }
        }

        protected override void CreateChildControls()
        {
            Controls.Add(_nodeId);
            // The dialog callback writes the picked id into the box through its ClientID, which
            // includes this naming container's prefix.
            Controls.Add(new LiteralControl(" <a href=\"#\" onclick=\"UmbClientMgr.openModalWindow('/umbraco/dialogs/treepicker.aspx?app=content&amp;treeType=content', 'Choose', true, 300, 400, 0, 0, '', function(r){ if (r.outVal) document.getElementById('" + _nodeId.ClientID + "').value = r.outVal; }); return false;\">Choose...</a>"));
            if (ShowXPath)
            {
                Controls.Add(new LiteralControl("<br/>XPath: "));
                Controls.Add(_xpath);
            }
        }
    }
}
