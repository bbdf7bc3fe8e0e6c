/*
 * Backs the workflow editor for the form whose id is Guid. Construction clears the UI elements and
 * adds none, BindModel fills the model from the request, and WorkFlows reads that form's workflows
 * from storage.
 */
using Umbraco.Cms.Web.Model.BackOffice;
using Umbraco.Cms.Web.Model.BackOffice.Editors;
using Umbraco.Cms.Web.Model.BackOffice.UIElements;
using Umbraco.Framework;
using System;
using System.Collections.Generic;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.MVC.Models
{
	public class WorkflowEditorModel : EditorModel, IModelBindAware
	{
		public WorkflowEditorModel(HiveId id)
			: this()
		{
			Mandate.ParameterNotEmpty(id, "id");

			base.Id = id;

		}

		public WorkflowEditorModel()
		{
			PopulateUIElements();
		}

		protected void PopulateUIElements()
		{
            UIElements.Clear();
		}

        public void BindModel(IModelUpdator modelUpdator)
        {
            Mandate.ParameterNotNull(modelUpdator, "updator");
            modelUpdator.BindModel(this, String.Empty);
        }

        public Guid Guid { get; set; }

        /// <summary>
        /// Opens a form store and a workflow store on every read, loads the form by Guid, fetches
        /// its workflows, then disposes both stores.
        /// </summary>
        public List<Workflow> WorkFlows
        {
            get
            {
                FormStorage fs = new FormStorage();
                var workflowStorage = new WorkflowStorage();
                var workflows = workflowStorage.GetAllWorkFlows(fs.GetForm(Guid));
                fs.Dispose();
                workflowStorage.Dispose();
                return workflows;
            }
        }
	}
}
