using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Umbraco.Forms.Core.Controls.Validation
{
    /// <summary>Valid when the field control has a value: text, a checked box or a selected item.</summary>
    public class RequiredValidator : BaseValidator
    {
        public string LabelControlToValidate { get; set; }

        protected override bool ControlPropertiesValid() { return FindControl(ControlToValidate) != null; }

        protected override bool EvaluateIsValid()
        {
            var control = FindControl(ControlToValidate);
            if (control is CheckBox) return ((CheckBox)control).Checked;
            if (control is ListControl) return ((ListControl)control).Items.Cast<ListItem>().Any(i => i.Selected && i.Value != "");
            if (control is TextBox) return ((TextBox)control).Text.Trim() != "";
            return GetControlValidationValue(ControlToValidate) is string value && value.Trim() != "";
        }
    }

    /// <summary>Regular-expression validation of the field's value (empty values pass; Required checks those).</summary>
    public class RegexValidator : RegularExpressionValidator
    {
        public string LabelControlToValidate { get; set; }
    }
}
