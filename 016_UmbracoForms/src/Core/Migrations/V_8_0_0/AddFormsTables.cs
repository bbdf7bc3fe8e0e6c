/*
 * Creates the database tables that hold form records, their field values and user permissions.
 * Each table is checked by name first and created from its DTO only if missing; otherwise a debug
 * message names it. This lets the migration run again against a partly or fully built schema.
 * Records come first, then record fields, then one value table per data type, then the two user
 * security tables.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Core.Persistence.Querying;
using Umbraco.Core.Persistence.SqlSyntax;
using Umbraco.Core.Scoping;
using Umbraco.Core.Services;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_0_0
{
    [RuntimeLevel(MinLevel = RuntimeLevel.Run)]
    public class AddFormsTables : MigrationBase
    {
	    public AddFormsTables(IMigrationContext context) : base(context) {}

	    public override void Migrate()
	    {
		    Logger.Debug<AddFormsTables>("Adding tables required to run Umbraco Forms");

		    // The checked names are literal strings and are not read from the DTOs, so if a DTO's
		    // table name changed, the existing table would no longer be detected here.
		    if (TableExists("UFRecords"))
			{
				Logger.Debug<AddFormsTables>("The Umbraco Forms DB table {TableName} already exists", "UFRecords");
		    }
		    else
		    {
				    Create.Table<Record>().Do();
            }

			if (TableExists("UFRecordFields"))
			{
				Logger.Debug<AddFormsTables>("The Umbraco Forms DB table {TableName} already exists", "UFRecordFields");
		    }
		    else
		    {
				    Create.Table<RecordField>().Do();
            }

			if (TableExists("UFRecordDataString"))
			{
				Logger.Debug<AddFormsTables>("The Umbraco Forms DB table {TableName} already exists", "UFRecordDataString");
		    }
		    else
		    {
				    Create.Table<RecordFieldDataString>().Do();
            }

			if (TableExists("UFRecordDataLongString"))
			{
				Logger.Debug<AddFormsTables>("The Umbraco Forms DB table {TableName} already exists", "UFRecordDataLongString");
		    }
		    else
		    {
				    // This table and every one after it is created with the flag set to true,
				    // while the records, record fields and string-data tables use the default
				    // overload.
				    Create.Table<RecordFieldDataLongString>(true).Do();
            }

			if (TableExists("UFRecordDataInteger"))
			{
				Logger.Debug<AddFormsTables>("The Umbraco Forms DB table {TableName} already exists", "UFRecordDataInteger");
		    }
		    else
		    {
				    Create.Table<RecordFieldDataInteger>(true).Do();
            }

			if (TableExists("UFRecordDataBit"))
			{
				Logger.Debug<AddFormsTables>("The Umbraco Forms DB table {TableName} already exists", "UFRecordDataBit");
		    }
		    else
		    {
				    Create.Table<RecordFieldDataBit>(true).Do();
            }

			if (TableExists("UFRecordDataDateTime"))
			{
				Logger.Debug<AddFormsTables>("The Umbraco Forms DB table {TableName} already exists", "UFRecordDataDateTime");
		    }
		    else
		    {
				    Create.Table<RecordFieldDataDateTime>(true).Do();
            }

            if (TableExists("UFUserSecurity"))
			{
				Logger.Debug<AddFormsTables>("The Umbraco Forms DB table {TableName} already exists", "UFUserSecurity");
		    }
		    else
		    {
				    Create.Table<UserSecurity>(true).Do();
            }

            if (TableExists("UFUserFormSecurity"))
			{
				Logger.Debug<AddFormsTables>("The Umbraco Forms DB table {TableName} already exists", "UFUserFormSecurity");
		    }
		    else
		    {
				    Create.Table<UserFormSecurity>(true).Do();
            }
	    }
    }
}
