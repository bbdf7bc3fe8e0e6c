/*
 * Clamps a DateTime into the range that SQL Server's datetime type accepts.
 */
using System;
using System.Data.SqlTypes;

namespace Umbraco.Courier.Core.Helpers
{
    public class Sql
    {
        /// <summary>
        /// The bounds come from SqlDateTime's limits, converted once to DateTime.
        /// </summary>
        private static readonly DateTime MinSqlDateTime = (DateTime)SqlDateTime.MinValue;
        private static readonly DateTime MaxSqlDateTime = (DateTime)SqlDateTime.MaxValue;

        /// <summary>
        /// Checks that a value is submittable as a sql DateTime
        /// </summary>
        /// <param name="dateTime"></param>
        public static DateTime ValidDateTime(DateTime dateTime)
        {
            // DateTime.MinValue lies below the SQL minimum and is raised to it. Values already
            // inside the range come back unchanged.
            if (dateTime < MinSqlDateTime)
            {
                dateTime = MinSqlDateTime;
            }
            else if (dateTime > MaxSqlDateTime)
            {
                dateTime = MaxSqlDateTime;
            }
            return dateTime;
        }
    }
}
