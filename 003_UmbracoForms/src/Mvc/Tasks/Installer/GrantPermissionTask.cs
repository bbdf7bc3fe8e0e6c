/*
 * After a package install, gives the installing back-office user access to the contour section and
 * refreshes their sign-in ticket. It relies on the event source being an MVC controller whose user
 * identity is an UmbracoBackOfficeIdentity; otherwise the casts throw.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Umbraco.Cms.Web;
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.DependencyManagement;
using Umbraco.Cms.Web.Security;
using Umbraco.Cms.Web.Tasks;
using Umbraco.Framework.Persistence.Model.Constants.Entities;
using Umbraco.Framework.Tasks;
using Umbraco.Hive;
using Umbraco.Hive.RepositoryTypes;

namespace Umbraco.Forms.MVC.Tasks.Installer
{
    [Task("{C43B3112-6335-4818-AD4D-0714D1359693}", "post-package-install")]
    public class GrantPermissionTask : AbstractWebTask
    {
        public GrantPermissionTask(IUmbracoApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        public override void Execute(TaskExecutionContext context)
        {
            //Assign user's extra permissions they will need to use Forms
            var controller = (Controller)context.EventSource;

            var id = ((UmbracoBackOfficeIdentity)controller.User.Identity).Id;
            using (var uow = ApplicationContext.Hive.OpenWriter<ISecurityStore>())
            {
                var user = uow.Repositories.Get<User>(id);
                // The user's applications are copied into a new list so "contour" can be appended
                // and assigned back.
                var applications = new List<string>(user.Applications);

                // add the forms section to the user
                applications.Add("contour");
                user.Applications = applications;

                uow.Repositories.AddOrUpdate(user);
                // The change is committed before a new auth ticket is built from the updated user,
                // so the ticket reflects the added section.
                uow.Complete();
                
                controller.HttpContext.CreateUmbracoAuthTicket(user);
            }
        }
    }
}
