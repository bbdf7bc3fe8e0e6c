using System;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Stored values are explicit, so existing numbers must not be renumbered.
    /// </summary>
    public enum ItemStatus
    {
        Packaged = 0,
        Extracted = 1,
        Deserialized = 2,
        [Obsolete("This status should not be used and will be removed in future versions")]
        Error = 3,
        Cancelled = 4,
        NeedPostProcessing = 5,
        Compared = 6,
        // Set by 013's persisters; they only produce the "did not complete" warning.
        MissingRefs = 7,
        UpdatedComplete = 8
    }
}
