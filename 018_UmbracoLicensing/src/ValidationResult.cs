using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace Umbraco.Licensing
{
    /// <summary>
    /// Validation outcomes: trial results sit between invalid and valid, and the valid results
    /// record how validity was matched.
    /// </summary>
    public enum ValidationResult
    {
        InValidLicense,
        CorruptedLicense,
        TrialLicense,
        AuthorizedTrialLicense,
        ValidLicense,
        /// <summary>
        /// Domain, IP and cloud variants tell callers which check matched.
        /// </summary>
        ValidLicenseByDomain,
        ValidLicenseByIp,
        ValidLicenseByCloud,

        //When only UD and UF is allowed in the license but the cloud sku is chosen (the cloud sku give access to everything currents and future within cloud and is not to be used if only UF and/or UD is allowed)
        InvalidUseOfCloudLicense
    }
}
