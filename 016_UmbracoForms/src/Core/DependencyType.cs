/*
 * Declares a three-value relationship enum and a settable contract that combines one of those
 * values with an allowed dependency count, a compare value and a flag.
 */
namespace Umbraco.Forms.Core
{
    public enum DependencyRelationship
    {
        MasterAndSlave,
        MasterOnly,
        SlaveOnly
    }
    public interface IDependencyType
    {
        DependencyRelationship Type { get; set; }
        int NumberOfDependenciesAllowed { get; set; }
        object CompareValue { get; set; }
        bool UseCompareValue { get; set; }
    }
}
