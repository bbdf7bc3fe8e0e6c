/*
 * Two encoding choices with implicit values from declaration order: Hex is 0 and Base32 is 1.
 */
namespace Umbraco.Licensing
{
    public enum TextEncoding
    {
        Hex,
        Base32
    }
}
