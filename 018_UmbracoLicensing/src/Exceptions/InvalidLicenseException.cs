/*
 * Plain subclass of Exception that adds no state and has no constructor taking an inner exception.
 */
using System;

namespace Umbraco.Licensing.Exceptions
{
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException()
        { }

        public InvalidLicenseException(string message)
            : base(message)
        { }
    }
}
