/*
 * Four revision log kinds, numbered implicitly from zero in declaration order.
 */
namespace Umbraco.Courier.Core.Diagnostics.Logging
{
    public enum RevisionLogType
    {
        Extraction,
        Packaging,
        Custom,
        Remote
    }
}
