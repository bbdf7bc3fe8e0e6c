/*
 * Calls the helper that creates the Contour tables once application startup completes. The task is
 * flagged to continue if it fails.
 */
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.Tasks;
using Umbraco.Forms.MVC.Helpers;
using Umbraco.Framework.Tasks;

namespace Umbraco.Forms.MVC.Tasks.Installer
{
    [Task("6F672EB1-8C40-430E-8B11-EC7805B6ADC3", "post-app-startup-complete", ContinueOnFailure = true)]
    public class CheckIfTablesAreInPlaceTask : AbstractWebTask
    {
        public CheckIfTablesAreInPlaceTask(IUmbracoApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        public override void Execute(TaskExecutionContext context)
        {
            DatabaseInstaller.CreateContourTables();
        }
    }
}
