/*
 * Creates the Contour tables only when Data.Helper reports they are missing, using the script
 * returned by ResourceHelper.SqlCreate.
 */
using System;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Managers;
using Umbraco.Forms.Data;

namespace Umbraco.Forms.MVC.Helpers
{
    public class DatabaseInstaller
    {
        public static void CreateContourTables()
        {
            if (!Data.Helper.AreContourTablesAvailable)
            {
                if (ProviderManager.Instance.DatabaseProvider.DatabaseEngine == DatabaseEngine.SqlServer)
                {
                    Data.Helper.Database.Execute(ResourceHelper.SqlCreate());
                }
                else
                {
                    // For any engine other than SqlServer, the script is split on ';' and each
                    // piece is executed on its own. A piece that throws is skipped, and the
                    // remaining pieces still run.
                    string[] lines = ResourceHelper.SqlCreate().Split(new char[] { ';' });
                    foreach (var line in lines)
                    {
                        try
                        {
                            Data.Helper.Database.Execute(line);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
    }
}
