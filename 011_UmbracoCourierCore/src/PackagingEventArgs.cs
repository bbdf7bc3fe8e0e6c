/*
 * Cancelable event arguments for packaging; they add nothing to CancelEventArgs.
 */
using System.ComponentModel;
using Umbraco.Courier.Core.Interfaces;

namespace Umbraco.Courier.Core
{
    public class PackagingEventArgs : CancelEventArgs
    {
        public PackagingEventArgs()
        {

        }
    }
}
