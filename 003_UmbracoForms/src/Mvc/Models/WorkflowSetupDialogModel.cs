/*
 * Dialog data for creating or editing a form workflow: an optional workflow id, the workflow, its
 * form, name, active flag and type. Name and Type carry required-field validation messages.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.PetaPoco.Pocos;

namespace Umbraco.Forms.MVC.Models
{
    public class WorkflowSetupDialogModel
    {
        public Guid? WorkflowId { get; set; }
        public Workflow Workflow { get; set; }
        public string State { get; set; }
        public Guid FormId { get; set; }

        [Required(ErrorMessage="Name is required.")]
        public string Name { get; set; }
        public bool Active { get; set; }

        [Required(ErrorMessage="Type is required.")]
        public Guid Type { get; set; }
        public string Submit { get; set; }
    }
}
