/*
 * Three dependency kinds, implicitly numbered zero to two: child, optional and mandatory.
 */
namespace Umbraco.Courier.Core.Enums
{
    public enum DependencyType
    {
        Child,
        Optional,
        Mandatory
    }
}
