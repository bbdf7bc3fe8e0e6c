namespace Umbraco.Forms.Core.Enums
{
    /// <summary>State of a record; PartiallySubmitted = saved before its last page.</summary>
    public enum FormState
    {
        PartiallySubmitted,
        Submitted,
        Approved,
        Disapproved,
        NotApproved,
        WaitingForApproval,
        Deleted
    }

    public enum FormSecurityType
    {
        Default,
        Edit,
        View,
        Restricted,
        Full
    }

    /// <summary>Three UI releases name the same three choices; the aliases keep them agreeing.</summary>
    public enum FormFieldIndication
    {
        None = 0, NoIndicator = 0,
        Mandatory = 1, MandatoryOnly = 1, SuffixMandatory = 1,
        Optional = 2, OptionalOnly = 2, SuffixNotMandatory = 2
    }

    public enum RecordActionStatus
    {
        Completed = 0, Complete = 0,
        Failed = 1
    }

    public enum WorkflowExecutionStatus
    {
        Completed,
        Failed,
        Cancelled,
        NotConfigured
    }
}
