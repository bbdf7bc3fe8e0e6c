/*
 * Creates the user group start folders table from the UserGroupStartFolder DTO when it is missing.
 * When it already exists, it logs at debug level instead, so the step can run again without error.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_12_0
{

    [RuntimeLevel(MinLevel = RuntimeLevel.Run)]
    public class AddUserGroupStartFolders : FormsMigrationBase
    {
        public AddUserGroupStartFolders(IMigrationContext context) : base(context) {}

	    public override void Migrate()
	    {
		    Logger.Debug<AddUserGroupStartFolders>($"Adding tables required to store user group start folders.");

            if (TableExists("UFUserGroupStartFolders"))
		    {
			    Logger.Debug<AddUserGroupStartFolders>("The Umbraco Forms DB table {TableName} already exists", "UFUserGroupStartFolders");
		    }
		    else
		    {
			    Create.Table<UserGroupStartFolder>().Do();
		    }
            
	    }
    }
}
