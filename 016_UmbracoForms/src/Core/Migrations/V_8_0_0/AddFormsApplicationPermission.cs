/*
 * Gives the admin user group access to the forms section. Inside a scope it loads the group by its
 * alias and checks its allowed sections. It adds the section and saves the group only when the
 * section is absent, so a rerun just logs a debug message and changes nothing.
 */
using System.Linq;
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Core.Scoping;
using Umbraco.Core.Services;

namespace Umbraco.Forms.Core.Migrations.V_8_0_0
{
    [RuntimeLevel(MinLevel = RuntimeLevel.Run)]
    public class AddFormsApplicationPermission : MigrationBase
    {
        private readonly IUserService _userService;
        private readonly IScopeProvider _scopeProvider;

        public AddFormsApplicationPermission(IMigrationContext context, IUserService userService,
            IScopeProvider scopeProvider) : base(context)
        {
            _userService = userService;
            _scopeProvider = scopeProvider;
        }

        public override void Migrate()
        {
            using (var scope = _scopeProvider.CreateScope())
            {
                var adminGroup = _userService.GetUserGroupByAlias("admin");

                if (adminGroup.AllowedSections.Contains("forms"))
                {
                    Logger.Debug<AddFormsApplicationPermission>(
                        "The Umbraco Forms Application/Section has been assigned to the Admin group already");
                }
                else
                {
                    adminGroup.AddAllowedSection("forms");
                    _userService.Save(adminGroup);
                }

                // Completing the scope commits the save; if the scope were disposed without
                // completing, the change would be rolled back.
                scope.Complete();
            }
        }
    }
}
