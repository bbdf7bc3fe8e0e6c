/*
 * Calls the same Contour table creation helper after a package install, without the
 * continue-on-failure flag that the startup task uses.
 */
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.Tasks;
using Umbraco.Forms.MVC.Helpers;
using Umbraco.Framework.Tasks;

namespace Umbraco.Forms.MVC.Tasks.Installer
{
    [Task("{C1C251E1-CACF-447A-9516-694251C16B08}", "post-package-install")]
    public class CreateDatabaseTask : AbstractWebTask
    {
        public CreateDatabaseTask(IUmbracoApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        public override void Execute(TaskExecutionContext context)
        {
            DatabaseInstaller.CreateContourTables();
        }
    }
}
