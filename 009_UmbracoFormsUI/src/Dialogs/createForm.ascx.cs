/*
 * Back-office control that creates a form. On first load it lists the configured templates. On a
 * valid submit it passes the request's nodeType, the chosen template index and the entered name to
 * the create handler, then runs client script that opens the returned URL and closes the modal.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.UI.Dialogs {
	public class createForm : System.Web.UI.UserControl {
		protected RequiredFieldValidator RequiredFieldValidator1;
		protected TextBox rename;
		protected ListBox formTemplate;
		protected TextBox Textbox1;
		protected Button sbmt;
		protected Button Button1;

		protected void Page_Load(object sender, EventArgs e) {
			sbmt.Text = umbraco.ui.Text("create");

			if (!IsPostBack) // listed once, also when a failed validator renders the dialog again
				foreach(string file in Config.GetTemplates()) {
					formTemplate.Items.Add(new ListItem(file, file));
				}
		}

		protected void sbmt_Click(object sender, EventArgs e) {
			if(base.Page.IsValid) {
				// The URL is JavaScript-string-encoded because it is placed inside single-quoted
				// script literals below.
				string url = System.Web.HttpUtility.JavaScriptStringEncode(umbraco.presentation.create.dialogHandler_temp.Create(umbraco.helper.Request("nodeType"), formTemplate.SelectedIndex, rename.Text));

				// Newer versions use UmbClientMgr, while older ones set the top frame directly and
				// refresh the tree.
				base.Page.ClientScript.RegisterClientScriptBlock(GetType(), "refresh",  Umbraco.Forms.Core.CompatibilityHelper.IsVersion4dot5OrNewer ? " UmbClientMgr.contentFrame('" + url + "'); UmbClientMgr.closeModalWindow('')" : " top.right.location.href = '" + url + "'; top.refreshTree(false, true); top.closeModal();", true);
			}
		}
	}
}
