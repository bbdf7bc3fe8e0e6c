/*
 * Draws a macro-parameter picker that lists forms as radio buttons and keeps the chosen form id in
 * a hidden input named after the control's ClientID. Render reads every form from FormStorage,
 * sorted by name. It shows only the forms the current user may access and, when the request
 * carries an "editor" value, may also add in the editor. A client script registered in OnLoad
 * copies the checked radio's value into the hidden input whenever the selection changes. Value
 * returns the posted "selectedform" when present, and otherwise the stored value.
 */
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using umbraco.interfaces;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.UI.MacroRenderings
{
	public class FormPicker : WebControl, IMacroGuiRendering
	{
		public FormPicker()
		{
		}

		private string m_value = "";

		public  bool ShowCaption
		{ 
    		get{ return true; }
		}

	

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);

			// The script binds on document ready because Render writes the radio buttons later.
			// Because it is keyed "selected", it is registered at most once per page for this
			// control type.
			string jscall = "$(document).ready(function() {";
			jscall += "$(\"input[name='selectedform']\").change(function() {";
			jscall += "$('#" + this.ClientID + "').val($(\"input[name='selectedform']:checked\").val()); });";
			jscall += " });";

			this.Page.ClientScript.RegisterClientScriptBlock(GetType(), "selected", jscall, true);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteLine("<div class=\"formselect\">");
			var fs = new FormStorage();
			var l = fs.GetAllForms(false).OrderBy(f => f.Name).ToList();
			foreach (Form f in l)
			{

                if (Security.HasAccessToForm(f.Id))
                {
                    bool canAdd = true;                   
                    if (HttpContext.Current.Request["editor"] != null)
                    {                        
                        canAdd = Security.CanCurrentUserAddInEditor(f.Id);                        
                    }   

                    
                    if (canAdd)
                    {
                        string selected = string.Empty;
                        // The stored value is compared with the form's Guid string in its default
                        // format, and only an exact match marks the radio as checked.
                        if (m_value == f.Id.ToString()) selected = "checked";
                        writer.WriteLine("<input type=\"radio\" name=\"selectedform\" class=\"radio\" value=\"" + f.Id + "\" id=\"rb_" + f.Id + "\" " + selected + "/>");
                        writer.WriteLine("<label for=\"rb_" + f.Id + "\">");
                        writer.WriteLine(HttpUtility.HtmlEncode(f.Name));
                        writer.WriteLine("</label>");
                        writer.WriteLine("<div class=\"form\">");
                        writer.WriteLine("<small>");
                        writer.WriteLine(HttpUtility.HtmlEncode(getFormFields(f)));
                        writer.WriteLine("</small>");
                        writer.WriteLine("</div>");
                    }
                }
			}
			fs.Dispose();
			writer.WriteLine("<input type=\"hidden\" id=\"" + this.ClientID + "\" name=\"" + this.ClientID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(Value) + "\">");
			writer.WriteLine("</div>");
			base.Render(writer);
		}
		/// <summary>
		/// Gets or sets the value. Persisted before the page is drawn
		/// </summary>
		/// <value>The value.</value>
		public string Value
		{
			get
			{
				// Get the selected form if any
				if (!string.IsNullOrEmpty(HttpContext.Current.Request["selectedform"])) {
					m_value = HttpContext.Current.Request["selectedform"]; }
				return m_value;
			}
			set { m_value = value; }
		}

		/// <summary>
		/// Builds a short caption list. Up to four fields are joined with " ," and a final " and ",
		/// so fields A, B and C give "A ,B and C". With more fields, the first four are shown
		/// followed by a count of the rest.
		/// </summary>
		public string getFormFields(Form f)
		{
			string[] numberWords = new string[] { "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten" }; 
			string s = string.Empty;
			if (f.AllFields.Count <= 4)
			{
				int i = 1;
				foreach (Field fd in f.AllFields)
				{
					s += fd.Caption;
					// i is one-based, so " and " goes before the last caption and nothing follows
					// it. A single field yields just its caption, and no fields yield an empty
					// string.
					if (i == f.AllFields.Count - 1)
					{
						s += " and ";
					}
					else if (i < f.AllFields.Count)
					{
						s += " ,";
					}
					i++;
				}
			}
			else
			{
				for (int j = 0; j < 3; j++)
				{
					s = s + f.AllFields[j].Caption + " ,";
				}
				s = s + f.AllFields[3].Caption + " and ";
				// Counts 5 to 14 map to numberWords indexes 0 to 9 and count the fields past the
				// first four. For example, 7 fields give "A ,B ,C ,D and three additional fields",
				// and 5 fields give the singular "one additional field".
				if (f.AllFields.Count > 14)
				{
					s += "a lot more";
				}
				else
				{
					s = s + numberWords[(f.AllFields.Count - 5)] + " additional field";
					if (f.AllFields.Count != 5) s += "s";
				}
			}
			return s;
		}
	}
}
