// Stand-in for the CMS host's web library: legacy namespaces of the back office that the parts import but call
// nothing in (the base REST extensions, the developer section's packages). Not the host itself.
namespace umbraco.presentation.umbracobase
{
    internal static class NamespaceHolder { }
}

namespace umbraco.presentation.developer.packages
{
    internal static class NamespaceHolder { }
}
