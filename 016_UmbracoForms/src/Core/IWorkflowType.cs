using System;
using System.Collections.Generic;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core
{
    /// <summary>
    /// Contract for a workflow implementation that runs on a record with its event arguments and
    /// returns an execution status. Its name, description, id and workflow are read-only. Settings
    /// are returned by a method, and ValidateSettings reports problems as a list of Exception
    /// objects.
    /// </summary>
    public interface IWorkflowType
    {
        WorkflowExecutionStatus Execute( Record record, RecordEventArgs e );
        string Name { get; }
        string Description { get; }
        Guid Id { get; }
        Workflow Workflow { get; }
        Dictionary<string, Setting> Settings();
        List<Exception> ValidateSettings();
    }
}
