using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using Umbraco.Core.IO;

namespace Umbraco.Forms.Core.Providers.FieldTypes
{
    /// <summary>A file upload (003 Mvc FormRenderController names it by Guid): the posted file is saved under the
    /// UploadStorageDirectory setting and its path there (what 009 FileProxy serves) becomes the value; without a
    /// posted file the field keeps the path it holds.</summary>
    public class FileUpload : FieldType
    {
        public FileUpload()
        {
            Id = new Guid("84A17CF8-B711-46a6-9840-0E4A072AD000");
            Name = "File upload";
            Description = "Renders an upload field";
            DataType = FieldDataType.String;
        }

        protected override WebControl CreateEditor()
        {
            return new System.Web.UI.WebControls.FileUpload { ID = AssociatedField != null ? AssociatedField.Id.ToString() : Guid.NewGuid().ToString() };
        }

        public override string RenderPreview() { return "<input type=\"file\" />"; }

        public override List<object> ProcessValue(HttpContextBase context)
        {
            var values = new List<object>();
            // posted under the editor's name on the WebForms form, under the field id from the MVC form's view
            var name = Rendered ? Editor.UniqueID : AssociatedField != null ? AssociatedField.Id.ToString() : null;
            var file = context != null && name != null ? context.Request.Files[name] : null;
            if (file != null && file.ContentLength > 0)
            {
                var relative = "/" + AssociatedField.Id + "/" + Guid.NewGuid() + "/" + Path.GetFileName(file.FileName);
                var target = IOHelper.MapPath(Configuration.GetSetting("UploadStorageDirectory") + relative);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                file.SaveAs(target);
                values.Add(relative);
            }
            else if (AssociatedField != null) values.AddRange(AssociatedField.Values);   // posted without a file: the stored one stays
            Values = values;
            return values;
        }
    }
}
