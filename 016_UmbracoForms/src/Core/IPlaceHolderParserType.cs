/*
 * Contract for replacing placeholders in a value, given the request context and a record.
 */
using System.Web;

namespace Umbraco.Forms.Core
{
    public interface IPlaceHolderParserType
    {
        string Parse(HttpContext Context, Record record, string value);
    }
}
