/*
 * Creates the two tables holding user group permissions: one for group-wide settings and one for
 * settings tied to a single form. Each is created from its DTO only when no table of that name
 * exists; otherwise a debug message is logged, so repeated runs leave existing tables alone.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_11_0
{

    [RuntimeLevel(MinLevel = RuntimeLevel.Run)]
    public class AddUserGroupPermissions : FormsMigrationBase
    {
        public AddUserGroupPermissions(IMigrationContext context) : base(context) {}

	    public override void Migrate()
	    {
		    Logger.Debug<AddUserGroupPermissions>($"Adding tables required to store user group permissions.");

		    if (TableExists("UFUserGroupSecurity"))
		    {
			    Logger.Debug<AddUserGroupPermissions>("The Umbraco Forms DB table {TableName} already exists", "UFUserGroupSecurity");
		    }
		    else
		    {
			    Create.Table<UserGroupSecurity>().Do();
		    }

		    //Permissions schema per individual form if the permission is related to that form
		    if (TableExists("UFUserGroupFormSecurity"))
		    {
			    Logger.Debug<AddUserGroupPermissions>("The Umbraco Forms DB table {TableName} already exists", "UFUserGroupFormSecurity");
		    }
		    else
		    {
			    Create.Table<UserGroupFormSecurity>().Do();
		    }
	    }
    }
}
