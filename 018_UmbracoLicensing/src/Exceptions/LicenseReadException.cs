/*
 * Derives from Exception without extra data; the message constructor passes its text straight to
 * the base.
 */
using System;

namespace Umbraco.Licensing.Exceptions
{
    public class LicenseReadException : Exception
    {
        public LicenseReadException()
        { }

        public LicenseReadException(string message)
            : base(message)
        { }
    }
}
