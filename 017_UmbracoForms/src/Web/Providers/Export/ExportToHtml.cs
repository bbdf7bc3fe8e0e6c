/*
 * Turns form records matching a filter into an HTML string by querying the database and rendering
 * the results through a partial view.
 */
using Umbraco.Forms.Core;
using Umbraco.Forms.Web.BusinessLogic;
using Umbraco.Forms.Web.Helpers;
using Umbraco.Forms.Web.Models.Backoffice;
using Umbraco.Web;

namespace Umbraco.Forms.Web.Providers.Export
{
	public class ExportToHtml : ExportType
	{
		public ExportToHtml()
		{
			this.Description = "Exports all data to a html table";
			this.Name = "Html";
			this.Id = new System.Guid("2B703D69-EEB8-4314-8FD7-3E35ACA1FBC4");
			this.FileExtension = "html";
            this.Icon = "icon-forms-table";
        }

		public override string ExportRecords(RecordExportFilter filter)
		{
            string viewLocation = "~/Views/Partials/Forms/Export/html.cshtml";
            // Reads the database context from UmbracoContext.Current, so this needs a current
            // Umbraco context.
            EntrySearchResultCollection result = FormRecordSearcher.QueryDataBase(filter, UmbracoContext.Current.Application.DatabaseContext);
            // The search result collection becomes the model of the partial view, and its rendered
            // markup is the export content.
            return ViewHelper.RenderPartialViewToString(viewLocation, result);
		}
	}
}
