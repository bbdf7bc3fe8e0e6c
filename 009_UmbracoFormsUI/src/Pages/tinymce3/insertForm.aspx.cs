/*
 * Inserts a form macro into the rich text editor from a dialog. A request carrying umb_formguid is
 * redirected to the form picker dialog. Otherwise InsertFormMacro renders the macro for the
 * current page and version and passes the markup to client script.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using umbraco.cms.businesslogic.macro;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.UI.Pages.tinymce3
{
    public partial class insertForm : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request["umb_formguid"] != null)
            {
                Response.Redirect("../formPickerCreateFormDialog.aspx?guid=" + Request["umb_formguid"]);
            }
        }

        protected void InsertFormMacro(object sender, EventArgs e)
        {
            int umbPageId = int.Parse(umbraco.helper.Request("umbPageId"));
            Guid umbVersionId = new Guid(umbraco.helper.Request("umbVersionId"));
            // Throws if the text box does not hold a valid Guid, before anything is rendered.
            Guid formGuid = new Guid(tb_guid.Text);

            string formsLink = "macroAlias=\"" + Configuration.macroAlias + "\" formGuid=\"" + formGuid.ToString() + "\"";
            
            Hashtable macroparams = new Hashtable();
            macroparams.Add("macroAlias", Configuration.macroAlias ); 
            macroparams.Add("formGuid", formGuid.ToString());

            HttpContext.Current.Items["macrosAdded"] = 0;
            HttpContext.Current.Items["pageID"] = umbPageId.ToString();

            umbraco.page pageobject = new umbraco.page(umbPageId, umbVersionId);
            // Backslashes are escaped before single quotes so that the backslashes added for the
            // quotes are not doubled again. This lets the text sit inside a single-quoted
            // JavaScript string, e.g. it's becomes it\'s.
            string head = umbraco.macro.renderMacroStartTag(macroparams, umbPageId, umbVersionId).Replace("\\", "\\\\").Replace("'", "\\'");
            // The body also escapes forward slashes and turns line breaks into \n, so multi-line
            // macro output stays on one line of the script string.
            string body = umbraco.macro.MacroContentByHttp(umbPageId, umbVersionId, macroparams).Replace("\\", "\\\\").Replace("'", "\\'").Replace("/", "\\/").Replace("\n", "\\n");
            // Output containing <script in any letter case is replaced by a notice whose
            // apostrophe is already escaped for the string.
            if (body.Length > 0 && body.ToLower().IndexOf("<script") > -1)
                body = "<b>Macro rendering contains script code</b><br/>This macro won\\'t be rendered in the editor because it contains script code. It will render correct during runtime.";
            head += body;
            head += umbraco.macro.renderMacroEndTag();

            // The link attributes get their quotes escaped here, and the escaped head markup is
            // passed to umbracoEditMacroDo as its third argument.
            ClientScript.RegisterStartupScript(this.GetType(), "postbackScript", "<script type='text/javascript'>\n umbracoEditMacroDo('" + formsLink.Replace("'", "\\'") + "', '" + Configuration.macroAlias + "', '" + head + "');\n</script>");
            ClientScript.RegisterStartupScript(this.GetType(), "postbackScriptWindowClose", "<script type='text/javascript'>\n //setTimeout('window.close()',300);\n</script>");
        }
    }
}
