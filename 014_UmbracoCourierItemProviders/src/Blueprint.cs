/*
 * Blueprint is a Document subtype with no members of its own, so only its type sets it apart.
 */
namespace Umbraco.Courier.ItemProviders
{
    public class Blueprint : Document
    {

    }
}
