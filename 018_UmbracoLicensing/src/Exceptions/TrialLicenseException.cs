/*
 * Bare Exception subclass that holds nothing beyond a message, so handlers can catch it by type.
 */
using System;

namespace Umbraco.Licensing.Exceptions
{
    public class TrialLicenseException : Exception
    {
        public TrialLicenseException()
        { }

        public TrialLicenseException(string message)
            : base(message)
        { }
    }
}
