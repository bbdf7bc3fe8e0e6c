/*
 * Provides a process-wide ISqlHelper built from the Umbraco DSN, along with a helper that clamps
 * DateTime values into the range SQL Server's datetime type accepts. The helper is created lazily
 * on the first Connect and then reused for every later call through static state.
 */
using System;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.UI.Tasks;
using Umbraco.Courier.UI.Trees;
using umbraco.DataLayer;


namespace Umbraco.Courier.UI.Security
{
    [Obsolete("DO NOT USE THIS IT WILL BE REMOVED IN FUTURE VERSIONS, it is not used anywhere")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class Sql
    {
        /// <summary>
        /// Captured once, when the type is initialised, so a later change to the DSN does not reach
        /// this class.
        /// </summary>
        private static readonly string ConnString = umbraco.GlobalSettings.DbDSN;
        public static string ConnectionString = ConnString;

        private static ISqlHelper _sqlHelper;

        private static readonly DateTime MinSqlDateTime = (DateTime)System.Data.SqlTypes.SqlDateTime.MinValue;
        private static readonly DateTime MaxSqlDateTime = (DateTime)System.Data.SqlTypes.SqlDateTime.MaxValue;

        public static ISqlHelper SqlHelper
        {
            get
            {
                return Connect();
            }
        }

        public static ISqlHelper Connect()
        {
            return Connect(ConnString);
        }

        /// <summary>
        /// The first call decides the connection. Later calls return the cached helper even if they
        /// pass a different connection string.
        /// </summary>
        public static ISqlHelper Connect(string connection)
        {
            if (_sqlHelper == null)
            {
                _sqlHelper = DataLayerHelper.CreateSqlHelper(connection);
            }

            return _sqlHelper;
        }

        /// <summary>
        /// Values below SqlDateTime.MinValue are raised to it and values above SqlDateTime.MaxValue
        /// are lowered to it. For example, DateTime.MinValue comes back as SqlDateTime.MinValue
        /// converted to DateTime.
        /// </summary>
        public static DateTime ValidDateTime(DateTime dateTime)
        {
            if (dateTime < MinSqlDateTime)
            {
                dateTime = MinSqlDateTime;
            }
            if (dateTime > MaxSqlDateTime)
            {
                dateTime = MaxSqlDateTime;
            }

            return dateTime;
        }
    }
}
