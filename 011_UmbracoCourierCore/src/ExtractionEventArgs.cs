using System.ComponentModel;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Used to get/initialize data required during extraction of data
    /// </summary>
    public class ExtractionEventArgs : CancelEventArgs
    {

        /// <summary>
        /// Inherits Cancel from CancelEventArgs so handlers can stop extraction.
        /// </summary>
        public ExtractionEventArgs()
        {
            
        }

    }
}
