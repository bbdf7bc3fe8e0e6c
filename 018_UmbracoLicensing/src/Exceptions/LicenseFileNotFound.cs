/*
 * Exception type whose only members are two constructors that forward to Exception.
 */
using System;

namespace Umbraco.Licensing.Exceptions
{
    public class LicenseFileNotFound : Exception
    {
        public LicenseFileNotFound()
        { }

        public LicenseFileNotFound(string message)
            : base(message)
        { }
    }
}
