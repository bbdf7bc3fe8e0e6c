/*
 * Abstract base that leaves turning a given text into its dictionary text to each subclass.
 */
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core
{
    public abstract class DictionaryProviderType : IDictionaryProviderType
    {
        public abstract string GetText(string text);
    }
}
