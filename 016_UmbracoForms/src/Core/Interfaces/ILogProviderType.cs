/*
 * Contract for writing debug and error messages to a log.
 */
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core.Interfaces
{
    public interface ILogProviderType
    {
        void Debug(string message);
        void Error(string message);
    }
}
