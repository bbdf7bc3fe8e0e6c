/*
 * Contract that maps a piece of text to its dictionary text.
 */
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core.Interfaces
{
    public interface IDictionaryProviderType
    {
        string GetText(string text);
    }
}
