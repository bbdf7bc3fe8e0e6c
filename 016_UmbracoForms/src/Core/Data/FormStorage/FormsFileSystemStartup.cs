/*
 * Reads the shared FormsFileSystem instance once the application has started and discards the
 * value, so only the access at startup matters.
 */
using Umbraco.Core;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Core.Data.FormStorage
{
    public class FormsFileSystemStartup : ApplicationEventHandler
    {
        protected override void ApplicationStarted(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
        {
            // The local is never used, so the property access is the whole effect.
            var fileSystemService = FormsFileSystem.Instance;
        }
    }
}
