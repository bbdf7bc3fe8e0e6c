/*
 * Long-text field type that reuses the base editor and switches it to multi-line.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;

namespace Umbraco.Forms.Core.Providers.FieldTypes
{
    /// <summary>A multi-line text box; the default field type of long text fields (009 Config).</summary>
    public class Textarea : FieldType
    {
        public Textarea()
        {
            Id = new Guid("023F09AC-1445-4bcb-B8FA-AB49F33BD046");
            Name = "Long answer";
            Description = "Renders a html textarea";
            DataType = FieldDataType.LongString;
        }

        protected override WebControl CreateEditor()
        {
            // The cast expects the base editor to be a TextBox; any other control type throws
            // InvalidCastException here.
            var box = (TextBox)base.CreateEditor();
            // MultiLine makes the TextBox render as a textarea element.
            box.TextMode = TextBoxMode.MultiLine;
            return box;
        }

        public override string RenderPreview() { return "<textarea class=\"textarea\"></textarea>"; }
    }
}
