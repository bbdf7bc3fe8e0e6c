/*
 * Abstract base implementing ILogProviderType; ProviderManager casts the configured logger to this
 * class.
 */
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core
{
    public abstract class LogProviderType : ILogProviderType
    {
        public abstract void Debug(string message);
        public abstract void Error(string message);
    }
}
