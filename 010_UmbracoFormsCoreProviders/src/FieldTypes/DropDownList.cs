/*
 * Field type that renders an HTML select, filling the preview with the field's prevalues.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Umbraco.Forms.Core.Providers.FieldTypes
{
    /// <summary>A list of the field's prevalues; the field type of foreign-key fields (009 createFormFromDataSourceDialog).</summary>
    public class DropDownList : FieldType
    {
        public DropDownList()
        {
            Id = new Guid("0DD29D42-A6A5-11DE-A2F2-222256D89593");
            Name = "Dropdownlist";
            Description = "Renders a html select";
            DataType = FieldDataType.Text;
            // Marks the type as one that takes prevalues, which RenderPreviewWithPrevalues then
            // shows.
            SupportsPrevalues = true;
        }

        public override string RenderPreview() { return "<select class=\"dropdownlist\"></select>"; }

        public override string RenderPreviewWithPrevalues(List<object> prevalues)
        {
            // Each prevalue becomes one option with its string form HTML-encoded, so "a<b" shows
            // literally; an empty list gives an empty select.
            return "<select class=\"dropdownlist\">" + string.Concat(prevalues.Select(p => "<option>" + System.Web.HttpUtility.HtmlEncode(Convert.ToString(p)) + "</option>")) + "</select>";
        }
    }
}
