/*
 * Abstract base for placeholder parsers, marked with Priority 20; subclasses implement Parse using
 * the request context, the record and the raw value.
 */
using System.Web;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Common;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Core
{
    [Priority(20)]
    public abstract class PlaceHolderParserType : ProviderBase, IPlaceHolderParserType
    {
        public abstract string Parse(HttpContext Context, Record record, string value);
    }
}
