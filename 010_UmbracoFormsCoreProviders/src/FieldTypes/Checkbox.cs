/*
 * Field type that draws a check box whose checked state comes from the field's first value.
 */
using System;
using System.Web.UI.WebControls;

namespace Umbraco.Forms.Core.Providers.FieldTypes
{
    /// <summary>A check box; the default field type of yes/no fields (009 Config).</summary>
    public class Checkbox : FieldType
    {
        public Checkbox()
        {
            Id = new Guid("D5C0C390-AE9A-11DE-A69E-666455D89593");
            Name = "Checkbox";
            Description = "Renders a checkbox";
            DataType = FieldDataType.Boolean;
        }

        protected override WebControl CreateEditor()
        {
            bool isChecked;
            // Checked only when the first value's string form parses as boolean true. For example,
            // "True" is checked, while no value, null, "yes" or "1" leave it unchecked.
            return new CheckBox
            {
                ID = AssociatedField != null ? AssociatedField.Id.ToString() : Guid.NewGuid().ToString(),
                Checked = Values.Count > 0 && bool.TryParse(Convert.ToString(Values[0]), out isChecked) && isChecked
            };
        }

        public override string RenderPreview() { return "<input type=\"checkbox\" />"; }
    }
}
