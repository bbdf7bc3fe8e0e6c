/*
 * Describes a stored workflow tied to a form by FormId: its type, settings, active flag,
 * sensitive-data choice, triggering form state and sort order.
 */
using System;
using System.Collections.Generic;
using Umbraco.Core.Models.Entities;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core.Models
{
    public interface IWorkflowEntity : IEntity, IRememberBeingDirty
    {
        string Name { get; set; }
        Guid FormId { get; set; }
        bool Active { get; set; }
        IncludeSensitiveData IncludeSensitiveData { get; set; }
        Guid WorkflowTypeId { get; set; }
        FormState ExecutesOn { get; set; }
        Dictionary<string, string> Settings { get; set; }
        int SortOrder { get; set; }
    }
}
