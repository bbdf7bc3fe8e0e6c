/*
 * Subclass of BaseRevisionHandler with no members of its own; its constructor forwards all four
 * arguments, so the base checks apply.
 */
namespace Umbraco.Courier.Core
{
    public class LicensedBaseRevisionHandler : BaseRevisionHandler
    {
        public LicensedBaseRevisionHandler(ExecutionContext executionContext, Repository source, Repository destination, string revision)
            : base(executionContext, source, destination, revision)
        { }
    }
}
