using System;
using System.Collections;
using System.Collections.Generic;

namespace Umbraco.Courier.Core.Exceptions
{
    /// <summary>
    /// When a data comparison between items shows mismatching data
    /// </summary>
    public class DataIntegrityException : System.Exception
    {
        /// <summary>
        /// Count of items saved per provider
        /// </summary>
        public IDictionary<string, Tuple<string, string>> ItemCount { get; private set; }

        /// <summary>
        /// The caller's dictionary is stored as is, not copied, so later changes to it show through
        /// ItemCount.
        /// </summary>
        public DataIntegrityException(string message, IDictionary<string, Tuple<string, string>> itemCount) : base(message)
        {
            ItemCount = itemCount;
        }
    }
}
