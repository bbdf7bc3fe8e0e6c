/*
 * Four log entry kinds with fixed values from zero (Information) to three (Success).
 */
namespace Umbraco.Courier.Core.Diagnostics.Logging
{
    public enum LogItemEntryType
    {
        Information = 0,
        Error = 1,
        Warning = 2,
        Success = 3
    }
}
