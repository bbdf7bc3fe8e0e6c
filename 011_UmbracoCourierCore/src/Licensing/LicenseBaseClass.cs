using Umbraco.Licensing;

namespace Umbraco.Courier.Core.Licensing
{
    /// <summary>
    /// Base class whose constructor enforces the trial host limit before any derived constructor
    /// body runs.
    /// </summary>
    public class LicenseBaseClass
    {
        /// <summary>
        /// When Derivates call this constructor, they ensure that if we are running as a trial, the dns can only be our local machine
        /// </summary>
        public LicenseBaseClass()
        {
            InfralutionLicensing.TrialLimitsCheck(true);
        }
    }
}
