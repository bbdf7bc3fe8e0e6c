using System;
using System.Linq;
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_11_0
{
    [RuntimeLevel(MinLevel = RuntimeLevel.Run)]
    public class AddViewAndEditEntriesPermissions : MigrationBase
    {
        public AddViewAndEditEntriesPermissions(IMigrationContext context) : base(context)
        {
        }

        public override void Migrate()
        {
            Logger.Debug<AddViewAndEditEntriesPermissions>(
                $"Adding permission schema for editing entries via the back-office.");

            // UFUserSecurity comes from AddFormsTables. Without it this step throws instead of
            // passing silently.
            if (TableExists("UFUserSecurity"))
            {
                //look for the ViewEntries prop, if it already exists we can assume this migration has completed.
                var columns = Context.SqlContext.SqlSyntax.GetColumnsInSchema(Context.Database).ToList();
                // The backfill from ManageForms runs only when ViewEntries is newly added. A rerun
                // therefore never overwrites values changed later.
                if (columns.SingleOrDefault(x =>
                        x.TableName == "UFUserSecurity" && x.ColumnName == nameof(UserSecurity.ViewEntries)) == null)
                {
                    // The columns list read above is not refreshed after this add. It is only
                    // reused for EditEntries, which is a different column.
                    AddColumn<UserSecurity>("UFUserSecurity", nameof(UserSecurity.ViewEntries));

                    //Because we already had access prior to view/edit entries, we'll set the ViewEntries value to the value we have
                    //already for ManageForms
                    Context.Database.Execute($"UPDATE UFUserSecurity SET ViewEntries = {nameof(UserSecurity.ManageForms)}");
                }

                //In the case this already existed for some reason, this will just no-op
                this.AddColumnIfNotExists<UserSecurity>(columns, "UFUserSecurity",
                    nameof(UserSecurity.EditEntries));
            }
            else
            {
                // Stops the migration so that later steps never run against a missing table.
                throw new InvalidOperationException(
                    "Table UFUserSecurity does not exist so the AddViewAndEditEntriesPermissionsmigration step cannot run.");
            }
        }
    }
}
