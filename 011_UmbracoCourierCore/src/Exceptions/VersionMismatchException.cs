using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;

namespace Umbraco.Courier.Core.Exceptions
{
    /// <summary>
    /// When a version data comparison between items shows mismatching data
    /// </summary>
    public class VersionMismatchException : System.Exception
    {
        /// <summary>
        /// Source and destination versions
        /// </summary>
        public IDictionary<string, Tuple<string, string>> Versions { get; private set; }

        /// <summary>
        /// Versions holds the caller's dictionary itself, not a copy, so later changes to it show
        /// through the exception.
        /// </summary>
        public VersionMismatchException(string message, IDictionary<string, Tuple<string, string>> versions) : base(message)
        {
            Versions = versions;
        }
    }
}
