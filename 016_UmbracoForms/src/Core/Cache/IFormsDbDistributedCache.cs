using Umbraco.Forms.Core.Interfaces;
using Umbraco.Forms.Core.Providers.DataSources;

namespace Umbraco.Forms.Core.Cache
{
    /// <summary>
    /// Contract for announcing cache changes to forms, folders, prevalue sources, workflows and
    /// data sources. Each entity kind has a Refresh and a Remove member that takes the changed
    /// object. Prevalues also get a call that refreshes all of them at once.
    /// </summary>
    public interface IFormsDbDistributedCache
    {
        void RefreshFolder(Models.Folder folder);
        void RemoveFolder(Models.Folder folder);
        void RefreshForms(Models.Form form);
        void RemoveForms(Models.Form form);
        void RefreshAllPreValueRuntime();
        void RefreshPreValue(IFieldPreValueSource fieldPreValueSource);
        void RemovePreValue(IFieldPreValueSource fieldPreValueSource);
        void RefreshWorkflow(IWorkflow workflow);
        void RemoveWorkflow(IWorkflow workflow);
        void RefreshDataSource(FormDataSource dataSource);
        void RemoveDataSource(FormDataSource dataSource);
    }
}
