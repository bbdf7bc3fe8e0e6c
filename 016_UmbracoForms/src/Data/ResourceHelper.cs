/*
 * Picks the SQL creation script for the configured database engine. MySQL and SQLCE each get their
 * own script, and any other engine gets the default script.
 */
namespace Umbraco.Forms.Data
{
    public class ResourceHelper
    {
        public static string SqlCreate()
        {
            switch (Core.Managers.ProviderManager.Instance.DatabaseProvider.DatabaseEngine)
            {
                case Core.Enums.DatabaseEngine.MySQL:
                    return Core.App_Data.SqlResouces.CreateMySQL;
                case Core.Enums.DatabaseEngine.SQLCE:
                    return Core.App_Data.SqlResouces.CreateSQLCE;
                default:
                    return Core.App_Data.SqlResouces.Create;
            }
        }
    }
}//ns
