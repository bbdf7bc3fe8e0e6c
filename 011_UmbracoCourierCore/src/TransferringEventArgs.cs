/*
 * Cancelable event arguments that add nothing to CancelEventArgs.
 */
using System.ComponentModel;

namespace Umbraco.Courier.Core
{
    public class TransferringEventArgs : CancelEventArgs
    {
        public TransferringEventArgs() { }
    }
}
