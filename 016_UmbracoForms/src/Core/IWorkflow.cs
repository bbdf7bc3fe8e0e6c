/*
 * Describes a configured workflow by its Guid, name, type, triggering form state, string settings
 * and an integer sort order.
 */
using System;
using System.Collections.Generic;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core
{
    public interface IWorkflow
    {
        Guid Id { get; set; }
        string Name { get; set; }
        WorkflowType Type { get; set; }
        FormState ExecutesOn { get; set; }
        Dictionary<string, string> Settings { get; set; }
        int SortOrder { get; set; }
    }
}
