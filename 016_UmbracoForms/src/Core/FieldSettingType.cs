/*
 * Editor controls for provider settings. Each subclass builds a WebControl for a setting and
 * exposes the control's text through Value, so after postback Value holds what was submitted.
 */
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Umbraco.Forms.Core.Attributes;

namespace Umbraco.Forms.Core
{
    /// <summary>The editor control of a provider setting; Value reads the rendered control after postback.</summary>
    public abstract class FieldSettingType : IFieldSettingType
    {
        public abstract string Value { get; set; }
        public List<string> Prevalues { get; set; } = new List<string>();
        public abstract WebControl RenderControl(Setting setting, Form form);
    }
}

namespace Umbraco.Forms.Core.FieldSetting
{
    using System.Web.UI.WebControls;
    using Umbraco.Forms.Core.Attributes;

    public class TextField : FieldSettingType
    {
        /// <summary>
        /// Each instance has one text box, so every RenderControl call returns the same control,
        /// and Value works before or after rendering.
        /// </summary>
        protected readonly TextBox Box = new TextBox { CssClass = "guiInputText guiInputStandardSize" };

        public override string Value { get { return Box.Text; } set { Box.Text = value; } }

        public override WebControl RenderControl(Setting setting, Form form)
        {
            // The control id is the setting's name with spaces removed, e.g. "Api Key" becomes
            // "ApiKey".
            Box.ID = setting.GetName().Replace(" ", "");
            return Box;
        }
    }

    public class Password : TextField
    {
        public Password() { Box.TextMode = TextBoxMode.Password; }

        public override WebControl RenderControl(Setting setting, Form form)
        {
            var control = base.RenderControl(setting, form);
            // A password-mode TextBox does not render its Text, so the value is written as an
            // attribute to keep a saved value in the box.
            Box.Attributes["value"] = Box.Text;
            return control;
        }
    }
}
