/*
 * Creates the user start folders table from the UserStartFolder DTO only when that table is
 * missing. Otherwise it logs at debug level, so rerunning the step is harmless.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_11_0
{

    [RuntimeLevel(MinLevel = RuntimeLevel.Run)]
    public class AddUserStartFolders : FormsMigrationBase
    {
        public AddUserStartFolders(IMigrationContext context) : base(context) {}

	    public override void Migrate()
	    {
		    Logger.Debug<AddUserStartFolders>($"Adding tables required to store user start folders.");

            if (TableExists("UFUserStartFolders"))
		    {
			    Logger.Debug<AddUserStartFolders>("The Umbraco Forms DB table {TableName} already exists", "UFUserStartFolders");
		    }
		    else
		    {
			    Create.Table<UserStartFolder>().Do();
		    }
            
	    }
    }
}
