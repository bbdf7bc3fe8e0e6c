/*
 * An exception type that passes only a message to System.Exception.
 */
namespace Umbraco.Courier.Core
{
    public class ProviderException : System.Exception
    {
        public ProviderException(string message) : base(message)
        {
            
        }
    }
}
