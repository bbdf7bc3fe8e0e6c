using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Umbraco.Courier.Core.Common.Extensions
{
    /// <summary>
    /// String conversions the persistence provider calls: a stable guid from a text (the same on
    /// every environment) and lenient number/date parsing (null when unparsable).
    /// </summary>
    public static class StringConversionExtensions
    {
        public static Guid ToGuid(this string value)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)));
            }
        }

        public static int? TryParseInt(this string value)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : (int?)null;
        }

        public static decimal? TryParseDecimal(this string value)
        {
            decimal result;
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : (decimal?)null;
        }

        public static DateTime? TryParseDateTime(this string value)
        {
            DateTime result;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : (DateTime?)null;
        }
    }
}
