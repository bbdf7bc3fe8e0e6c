// Stand-in for the CMS host (Umbraco.Core): the members the deployment add-on's NHibernate persistence calls; not the host itself.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Umbraco.Core.IO;
using Umbraco.Core.Services;

namespace Umbraco.Core
{
    public static partial class StringExtensions
    {
        public static string EnsureStartsWith(this string input, string toStartWith)
        {
            return input.StartsWith(toStartWith) ? input : toStartWith + input;
        }
    }

    public static class IntExtensions
    {
        public static string ToInvariantString(this int value) { return value.ToString(CultureInfo.InvariantCulture); }
    }

    public static class EnumerableExtensions
    {
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source) where T : class
        {
            return source.Where(x => x != null);
        }
    }
}

namespace Umbraco.Core.Models
{
    /// <summary>A stylesheet file under ~/css.</summary>
    public class Stylesheet
    {
        public Stylesheet(string path) { Path = path; }
        public string Path { get; private set; }
        public string Name { get { return System.IO.Path.GetFileName(Path); } }
    }
}

namespace Umbraco.Core
{
    // An extension (not an IFileService member) so the shared Services.cs stays as it is.
    public static class FileServiceStylesheetExtensions
    {
        /// <summary>The ~/css/*.css files, or only those named.</summary>
        public static IEnumerable<Models.Stylesheet> GetStylesheets(this IFileService fileService, params string[] names)
        {
            var folder = IOHelper.MapPath("~/css");
            if (!Directory.Exists(folder)) return Enumerable.Empty<Models.Stylesheet>();
            return Directory.GetFiles(folder, "*.css")
                .Where(f => names == null || names.Length == 0 || names.Contains(Path.GetFileName(f), StringComparer.OrdinalIgnoreCase))
                .Select(f => new Models.Stylesheet(Path.GetFileName(f))).ToList();
        }
    }
}

namespace Umbraco.Core.Persistence
{
    public static class DbConnectionExtensions
    {
        /// <summary>Opens the connection, retrying a few times on failure.</summary>
        public static void OpenWithRetry(this IDbConnection connection)
        {
            for (var attempt = 1; ; attempt++)
            {
                try { connection.Open(); return; }
                catch (Exception) { if (attempt >= 3) throw; System.Threading.Thread.Sleep(500 * attempt); }
            }
        }
    }
}
