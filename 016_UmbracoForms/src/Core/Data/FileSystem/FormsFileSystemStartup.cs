/*
 * Component whose Initialize reads FormsFileSystem.Instance so the instance is obtained when
 * Initialize runs; the value itself is not used.
 */
using Umbraco.Core;
using Umbraco.Core.Components;

namespace Umbraco.Forms.Core.Data.FileSystem
{
    public class FormsFileSystemStartup : UmbracoComponentBase, IUmbracoComponent
    {
        protected  void Initialize()
        {
            var fileSystem = Umbraco.Forms.Data.FileSystem.FormsFileSystem.Instance;
        }
    }
}
