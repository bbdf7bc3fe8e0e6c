/*
 * Identifies which database engine a provider targets, using fixed integer values.
 */
namespace Umbraco.Forms.Core.Enums
{
    public enum DatabaseEngine
    {
        SQLServer = 0,
        SQLCE = 1,
        MySQL = 2
    }
}
