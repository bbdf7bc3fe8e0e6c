/*
 * Subclass of Exception that carries only a message; the parameterless constructor leaves Message
 * to the base class default.
 */
using System;

namespace Umbraco.Licensing.Exceptions
{
    public class InvalidLicenseInformationException : Exception
    {
        public InvalidLicenseInformationException()
        { }

        public InvalidLicenseInformationException(string message)
            : base(message)
        { }
    }
}
