/*
 * Distinguishes the Umbraco major version that a context provider reports, using fixed integer
 * values.
 */
namespace Umbraco.Forms.Core.Enums
{
    public enum UmbracoVersion
    {
        V4 = 0,
        V5 = 1
    }
}
