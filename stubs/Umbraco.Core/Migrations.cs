// Stand-in for the CMS host (v7 era): migration entries and the product migration runner, the macro service over
// cmsMacro/cmsMacroProperty, media lookup by file path, and the profiling logger. Not the host itself; only the
// members the parts call, doing the plain work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Semver;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Persistence;
using Umbraco.Core.Persistence.SqlSyntax;
using Umbraco.Core.Services;

namespace Umbraco.Core
{
    public partial class ApplicationContext
    {
        public ProfilingLogger ProfilingLogger { get; } = new ProfilingLogger(new Logger());
    }

    public class ProfilingLogger
    {
        /// <summary>
        /// The host's ProfilingLogger also takes an IProfiler and exposes it as Profiler; this stub
        /// keeps only the logger.
        /// </summary>
        public ProfilingLogger(ILogger logger) { Logger = logger; }
        public ILogger Logger { get; private set; }
    }
}

namespace Umbraco.Core.Logging
{
    public static class LoggerExtensions
    {
        public static void Info<T>(this ILogger logger, string message) { logger.Info(typeof(T), message); }
        public static void Debug<T>(this ILogger logger, string message) { logger.Debug(typeof(T), message); }
    }
}

namespace Umbraco.Core.Models
{
    public interface IMigrationEntry
    {
        string MigrationName { get; }
        SemVersion Version { get; }
        DateTime CreateDate { get; }
    }

    public class MigrationEntry : IMigrationEntry
    {
        public string MigrationName { get; set; }
        public SemVersion Version { get; set; }
        public DateTime CreateDate { get; set; }
    }

    /// <summary>A cmsMacro row with its properties.</summary>
    public class Macro : IMacro
    {
        public int Id { get; set; }
        public Guid Key { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        /// <summary>The Razor script (cmsMacro.macroPython).</summary>
        public string ScriptPath { get; set; }
        public bool UseInEditor { get; set; }
        public List<MacroProperty> Properties { get; set; } = new List<MacroProperty>();
    }

    public class MacroProperty
    {
        public int Id { get; set; }
        public Guid Key { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public int SortOrder { get; set; }
        public string EditorAlias { get; set; }
    }
}

namespace Umbraco.Core.Services
{
    public partial class ServiceContext
    {
        public IMigrationEntryService MigrationEntryService { get; private set; }
        public IMacroService MacroService { get; private set; }
    }

    public interface IMigrationEntryService
    {
        IMigrationEntry CreateEntry(string migrationName, SemVersion version);
        IEnumerable<IMigrationEntry> GetAll(string migrationName);
    }

    /// <summary>Rows of umbracoMigration (name = product, version).</summary>
    public class MigrationEntryService : IMigrationEntryService
    {
        private readonly DatabaseContext _db;
        public MigrationEntryService(DatabaseContext db) { _db = db; }

        public IMigrationEntry CreateEntry(string migrationName, SemVersion version)
        {
            var entry = new MigrationEntry { MigrationName = migrationName, Version = version, CreateDate = DateTime.Now };
            _db.Database.Execute("INSERT INTO umbracoMigration (name, version, createDate) VALUES (@0, @1, @2)", migrationName, version.ToString(), entry.CreateDate);
            return entry;
        }

        public IEnumerable<IMigrationEntry> GetAll(string migrationName)
        {
            return _db.Database.Fetch<Row>("SELECT name AS Name, version AS Version, createDate AS CreateDate FROM umbracoMigration WHERE name = @0", migrationName)
                .Select(r => new MigrationEntry { MigrationName = r.Name, Version = SemVersion.Parse(r.Version, SemVersionStyles.Strict), CreateDate = r.CreateDate }).ToList();
        }

        public class Row
        {
            public string Name { get; set; }
            public string Version { get; set; }
            public DateTime CreateDate { get; set; }
        }
    }

    public interface IMacroService
    {
        Macro GetByAlias(string alias);
        Macro GetById(Guid key);
        void Save(Macro macro);
    }

    public class MacroService : IMacroService
    {
        private readonly DatabaseContext _db;
        public MacroService(DatabaseContext db) { _db = db; }

        private const string Columns = "id AS Id, uniqueId AS [Key], macroName AS Name, macroAlias AS Alias, macroPython AS ScriptPath, macroUseInEditor AS UseInEditor";

        public Macro GetByAlias(string alias) { return Load(_db.Database.Fetch<Macro>("SELECT " + Columns + " FROM cmsMacro WHERE macroAlias = @0", alias).FirstOrDefault()); }
        public Macro GetById(Guid key) { return Load(_db.Database.Fetch<Macro>("SELECT " + Columns + " FROM cmsMacro WHERE uniqueId = @0", key).FirstOrDefault()); }

        private Macro Load(Macro macro)
        {
            if (macro != null)
                macro.Properties = _db.Database.Fetch<MacroProperty>("SELECT id AS Id, uniquePropertyId AS [Key], macroPropertyName AS Name, macroPropertyAlias AS Alias, " +
                    "macroPropertySortOrder AS SortOrder, editorAlias AS EditorAlias FROM cmsMacroProperty WHERE macro = @0 ORDER BY macroPropertySortOrder", macro.Id);
            return macro;
        }

        /// <summary>Inserts or updates the cmsMacro row and its cmsMacroProperty rows.</summary>
        public void Save(Macro macro)
        {
            // This raises no Saving or Saved events and deletes no cmsMacroProperty rows for
            // properties dropped from the list, unlike the host's MacroService.Save, which raises
            // those events.
            var db = _db.Database;
            if (macro.Id == 0)
            {
                db.Execute("INSERT INTO cmsMacro (uniqueId, macroAlias, macroName, macroPython, macroUseInEditor) VALUES (@0, @1, @2, @3, @4)",
                    macro.Key, macro.Alias, macro.Name, macro.ScriptPath, macro.UseInEditor);
                macro.Id = db.ExecuteScalar<int>("SELECT id FROM cmsMacro WHERE macroAlias = @0 ORDER BY id DESC", macro.Alias);
            }
            else
                db.Execute("UPDATE cmsMacro SET uniqueId = @0, macroAlias = @1, macroName = @2, macroPython = @3, macroUseInEditor = @4 WHERE id = @5",
                    macro.Key, macro.Alias, macro.Name, macro.ScriptPath, macro.UseInEditor, macro.Id);
            foreach (var p in macro.Properties)
            {
                if (p.Id == 0)
                    db.Execute("INSERT INTO cmsMacroProperty (uniquePropertyId, editorAlias, macro, macroPropertySortOrder, macroPropertyAlias, macroPropertyName) VALUES (@0, @1, @2, @3, @4, @5)",
                        p.Key, p.EditorAlias, macro.Id, p.SortOrder, p.Alias, p.Name);
                else
                    db.Execute("UPDATE cmsMacroProperty SET uniquePropertyId = @0, editorAlias = @1, macroPropertySortOrder = @2, macroPropertyAlias = @3, macroPropertyName = @4 WHERE id = @5",
                        p.Key, p.EditorAlias, p.SortOrder, p.Alias, p.Name, p.Id);
            }
        }
    }

    public partial interface IMediaService
    {
        IMedia GetMediaByPath(string mediaPath);
        void DeleteMediaFile(string filepath);
        void Delete(IMedia media, int userId = 0);
    }

    public partial class MediaService
    {
        /// <summary>The media item whose umbracoFile property holds the path.</summary>
        public IMedia GetMediaByPath(string mediaPath)
        {
            // dataNtext is compared with LIKE on the bare path, with no wildcards added, so a path
            // held inside a JSON value (an image cropper's src) is not found here, while the
            // host's lookup also matches that form.
            var id = Db.Database.Fetch<int>("SELECT pd.contentNodeId FROM cmsPropertyData pd INNER JOIN cmsPropertyType pt ON pt.id = pd.propertytypeid " +
                "WHERE pt.Alias = 'umbracoFile' AND (pd.dataNvarchar = @0 OR pd.dataNtext LIKE @0)", mediaPath).FirstOrDefault();
            return id == 0 ? null : Query("n.id = @0", id).FirstOrDefault();
        }

        public void DeleteMediaFile(string filepath)
        {
            // Only the named file is removed; the host's DeleteMediaFile also removes the
            // thumbnails generated for that file.
            IO.FileSystemProviderManager.Current.MediaFileSystem.DeleteFile(filepath);
        }

        /// <summary>Deletes the media node's rows.</summary>
        public void Delete(IMedia media, int userId = 0)
        {
            // Only this node's own rows are removed: child media items stay and no Deleting or
            // Deleted events are raised, unlike the host's Delete, which handles descendants and
            // raises those events.
            foreach (var table in new[] { "cmsPropertyData WHERE contentNodeId", "cmsContentXml WHERE nodeId", "cmsMedia WHERE nodeId", "cmsContentVersion WHERE ContentId", "cmsContent WHERE nodeId", "umbracoNode WHERE id" })
                Db.Database.Execute("DELETE FROM " + table + " = @0", media.Id);
        }
    }
}

namespace Umbraco.Core.Persistence.Migrations
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MigrationAttribute : Attribute
    {
        public MigrationAttribute(string targetVersion, int sortOrder, string product)
        {
            TargetVersion = SemVersion.Parse(targetVersion, SemVersionStyles.Strict);
            SortOrder = sortOrder;
            ProductName = product;
        }
        public SemVersion TargetVersion { get; private set; }
        public int SortOrder { get; private set; }
        public string ProductName { get; private set; }
    }

    public abstract class MigrationBase
    {
        protected MigrationBase(ISqlSyntaxProvider sqlSyntax, ILogger logger) { SqlSyntax = sqlSyntax; Logger = logger; }
        public ISqlSyntaxProvider SqlSyntax { get; private set; }
        public ILogger Logger { get; private set; }
        public abstract void Up();
        public abstract void Down();
    }

    /// <summary>Runs the product's migrations with current &lt; version &lt;= target (by version, then sort order),
    /// then records the target version as the product's migration entry.</summary>
    public class MigrationRunner
    {
        private readonly IMigrationEntryService _entries;
        private readonly ILogger _logger;
        private readonly SemVersion _current, _target;
        private readonly string _product;

        public MigrationRunner(IMigrationEntryService migrationEntryService, ILogger logger, SemVersion currentVersion, SemVersion targetVersion, string productName)
        {
            _entries = migrationEntryService; _logger = logger; _current = currentVersion; _target = targetVersion; _product = productName;
        }

        public bool Execute(Database database)
        {
            var steps = TypeFinder.FindClassesOfType<MigrationBase>()
                .SelectMany(t => t.GetCustomAttributes<MigrationAttribute>().Select(a => new { Type = t, Attribute = a }))
                .Where(x => x.Attribute.ProductName == _product
                    && SemVersion.ComparePrecedence(x.Attribute.TargetVersion, _current) > 0
                    && SemVersion.ComparePrecedence(x.Attribute.TargetVersion, _target) <= 0)
                .OrderBy(x => x.Attribute.TargetVersion, SemVersion.PrecedenceComparer).ThenBy(x => x.Attribute.SortOrder).ToList();
            // Only Up is called, and the steps run without a transaction around them; the host's
            // runner wraps them in a database transaction and can also run Down when downgrading.
            foreach (var step in steps)
            {
                _logger.Info(typeof(MigrationRunner), "Running migration " + step.Type.Name + " (" + _product + " " + step.Attribute.TargetVersion + ")");
                var migration = (MigrationBase)Activator.CreateInstance(step.Type, SqlSyntaxContext.SqlSyntaxProvider ?? new SqlCeSyntaxProvider(), _logger);
                migration.Up();
            }
            _entries.CreateEntry(_product, _target);
            return true;
        }
    }
}

namespace Umbraco.Core.Publishing
{
    /// <summary>The host's publishing namespace, which the parts import; they use none of its types.</summary>
    internal static class PublishingNamespace { }
}
