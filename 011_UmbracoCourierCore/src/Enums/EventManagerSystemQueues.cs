namespace Umbraco.Courier.Core.Enums
{
    /// <summary>
    /// Named queues whose queued events run when that stage finishes.
    /// </summary>
    public enum EventManagerSystemQueues
    {
        PackagingComplete,
        ExtractionComplete,
        PostProcessingComplete,
        DBTransactionComplete,
        DeploymentComplete,
    }
}
