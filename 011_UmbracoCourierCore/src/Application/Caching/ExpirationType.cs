/*
 * Two expiration kinds with explicit values starting at one, absolute and sliding.
 */
namespace Umbraco.Courier.Core.Application.Caching
{
    public enum ExpirationType
    {
        AbsoluteExpiration = 1,
        SlidingExpiration = 2,
    }
}
