/*
 * Placeholder parser that hands the whole input string to DictionaryHelper.GetText and returns its
 * result.
 */
using System.Web;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Data;

namespace Umbraco.Forms.Core.Providers.PlaceHolderParserTypes
{
    [Priority(5)]
    public class ParseDictionaryPlaceHolders : PlaceHolderParserType
    {
        public ParseDictionaryPlaceHolders()
        {
            Name = "Parse dictionary items";
            Description = string.Empty;
            Id = new System.Guid("c8082bd3-f5d5-4901-91a0-92a288f8516b");
        }

        public override string Parse(HttpContext Context, Record record, string value)
        {
            // The record and HTTP context are not used; only the value itself is passed on.
            return DictionaryHelper.GetText(value);
        }
    }
}
