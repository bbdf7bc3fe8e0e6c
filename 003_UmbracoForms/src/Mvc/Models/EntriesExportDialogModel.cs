using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Core;
using Umbraco.Framework;

namespace Umbraco.Forms.MVC.Models
{
    /// <summary>
    /// Dialog model naming a form by HiveId and the export type chosen for its entries.
    /// </summary>
    public class EntriesExportDialogModel
    {
        public EntriesExportDialogModel(HiveId id) : this()
        {
            Umbraco.Framework.Mandate.ParameterNotEmpty(id, "id");
            this.Id = id;
        }

        public EntriesExportDialogModel()
        {
        }

        public HiveId Id { get; set; }
    
        public System.Guid? ExportTypeId { get; set; }

        /// <summary>
        /// Looks up the provider on every read. .Value throws InvalidOperationException when
        /// ExportTypeId is null, so it must be set before this is read.
        /// </summary>
        public ExportType ExportType {
            get
            {
                return ExportTypeProviderCollection.Instance.GetProvider(this.ExportTypeId.Value);
            }
        }

    }
}
