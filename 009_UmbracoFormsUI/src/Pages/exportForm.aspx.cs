/*
 * Sends the form named by the guid query value as a downloadable .ucf file holding its indented
 * XML export. If the value does not parse as a Guid, nothing is written. The storage is disposed
 * right after the form is read, before the response is built.
 */
using System;
using Umbraco.Forms.Data.Storage;
using System.Xml;
using Umbraco.Forms.Data;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.UI.Pages
{
    public partial class exportForm : umbraco.BasePages.UmbracoEnsuredPage
    {
        private Guid id;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (GuidHelper.GuidTryParse(Request["guid"], out this.id))
            {
                FormStorage storage = new FormStorage();
                Umbraco.Forms.Core.Form form = storage.GetForm(id);
                storage.Dispose();

                Response.AddHeader("Content-Disposition", "attachment;filename=\"" + form.Name + ".ucf\"");
                Response.ContentType = "application/octet-stream";

                XmlDocument xmlDoc = ImportExportHelper.ExportFormToXml(form);
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                XmlWriter writer = XmlWriter.Create(Response.OutputStream, settings);
                xmlDoc.Save(writer);
            }
        }
    }

}
