/*
 * Exposes one shared collection of placeholder parsers through the Singleton helper's Instance.
 */
using Umbraco.Forms.Core.Common;

namespace Umbraco.Forms.Core.Providers
{
    public class PlaceHolderParserTypeCollection : ProviderCollection<PlaceHolderParserType>
    {
        public static PlaceHolderParserTypeCollection Instance
        {
            get { return Singleton<PlaceHolderParserTypeCollection>.Instance; }
        }
    }
}
