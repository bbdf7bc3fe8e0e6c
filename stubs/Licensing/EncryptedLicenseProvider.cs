// Stand-in for the licence library's EncryptedLicenseProvider (not the real product), written from its callers
// in 018 (Validator). It reads the licence file but accepts no key: every licence check stays in force.
using System;
using System.IO;

namespace Umbraco.Licensing
{
    public class EncryptedLicenseProvider
    {
        /// <summary>
        /// Reads the licence file; a read error is rethrown unless LicenseUtilities.HandleIOExceptions is set,
        /// in which case no licence is returned. No key is accepted, so the result is always null.
        /// </summary>
        public EncryptedLicense GetLicense(string licenseParameters, string licenseFile)
        {
            try
            {
                File.ReadAllText(licenseFile);
            }
            catch (Exception) when (LicenseUtilities.HandleIOExceptions)
            {
                return null;
            }

            return null;
        }
    }
}
