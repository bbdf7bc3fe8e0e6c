/*
 * Builds one temporary site folder per test run, copies the shipped courier.config into it and
 * points the engine's Context at it, so `~/` paths and the settings resolve there without a web
 * host. The static constructor does this once, on first use of TestSite, which is why the empty
 * Init() is enough to trigger it. NewContext pairs the settings with TestPersistence.
 * TestPersistence answers node lookups from a static in-memory list, so every context and test
 * sees the same rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Configuration;
using Umbraco.Courier.Core.ProviderModel;

namespace Umbraco.Courier.Core.Tests
{
    /// <summary>
    /// A site folder in temp with the shipped config/courier.config; the engine's Context maps
    /// ~/ paths to it (no HttpContext). Settings is read once per test run, so every test uses
    /// this one folder.
    /// </summary>
    public static class TestSite
    {
        /// <summary>
        /// A GUID in "N" format, 32 hex digits with no dashes, makes the folder name unique to this
        /// process; it stays fixed for the whole run.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "courier-site-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// File.Copy throws if the shipped config is missing from the test output folder.
        /// BaseDirectory is set only after the copy exists.
        /// </summary>
        static TestSite()
        {
            Directory.CreateDirectory(Path.Combine(Root, "config"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site", "config", "courier.config"),
                Path.Combine(Root, "config", "courier.config"));
            Context.Current.BaseDirectory = Root;
        }

        /// <summary>Sets the site up before anything reads the settings.</summary>
        public static void Init() { }

        public static string Revisions
        {
            // The configured revisions path is mapped under Root on each read; the folder itself
            // is not created here.
            get { return Context.Current.MapPath(Settings.revisionsPath); }
        }

        /// <summary>An execution context over the test persistence (the NHibernate one is 013's).</summary>
        public static ExecutionContext NewContext()
        {
            // Each call makes a new ExecutionContext and a new provider, but all of them share the
            // static Nodes table.
            return new ExecutionContext(Context.Current.Settings, new TestPersistence());
        }
    }

    /// <summary>
    /// Database persistence for the engine's tests: node lookups over an in-memory table
    /// (the real provider is 013's NHibernateProvider).
    /// </summary>
    public class TestPersistence : ItemCrudProvider
    {
        /// <summary>
        /// Each row is (node id, unique id, name, type id). Tests fill the list directly. Nothing
        /// here clears it, so rows persist across tests.
        /// </summary>
        public static readonly List<Tuple<int, Guid, string, Guid>> Nodes = new List<Tuple<int, Guid, string, Guid>>();

        public TestPersistence()
        {
            // A fixed Id keeps every instance of this provider identified the same way.
            Id = new Guid("{A1C2B3D4-0000-4000-8000-000000000011}");
            Name = "Test persistence";
        }

        private Tuple<int, Guid, string, Guid> Find(Func<Tuple<int, Guid, string, Guid>, bool> f)
        {
            // Returns the first matching row, or null when none match; with duplicate unique ids,
            // the earliest-added row wins.
            return Nodes.Find(n => f(n));
        }

        /// <summary>
        /// Misses give 0, Guid.Empty or null. For example, with a row (1050, g, "Home", t),
        /// GetNodeId(g) is 1050 and GetNodeId(g, anotherType) is 0.
        /// </summary>
        public override int GetNodeId(Guid uniqueId) { var n = Find(x => x.Item2 == uniqueId); return n == null ? 0 : n.Item1; }
        public override int GetNodeId(Guid uniqueId, Guid type) { var n = Find(x => x.Item2 == uniqueId && x.Item4 == type); return n == null ? 0 : n.Item1; }
        public override Guid GetUniqueId(int nodeId) { var n = Find(x => x.Item1 == nodeId); return n == null ? Guid.Empty : n.Item2; }
        public override Guid GetUniqueId(int nodeId, Guid type) { var n = Find(x => x.Item1 == nodeId && x.Item4 == type); return n == null ? Guid.Empty : n.Item2; }
        public override Guid GetUniqueId(string name, Guid type) { var n = Find(x => x.Item3 == name && x.Item4 == type); return n == null ? Guid.Empty : n.Item2; }
        public override string GetNodeName(Guid uniqueId, Guid type) { var n = Find(x => x.Item2 == uniqueId && x.Item4 == type); return n == null ? null : n.Item3; }
        /// <summary>
        /// The bulk and query lookups throw NotSupportedException, so a test that reaches one fails
        /// at that call.
        /// </summary>
        public override Dictionary<Guid, int> GetNodeIds(params Guid[] uniqueIds) { throw new NotSupportedException(); }
        public override Dictionary<Guid, int> GetNodeIds(Guid type, params Guid[] uniqueIds) { throw new NotSupportedException(); }
        public override Guid GetUniqueIdFromMediaFile(string filepath) { return Guid.Empty; }
        public override Dictionary<int, Guid> GetUniqueIds(params int[] nodeId) { throw new NotSupportedException(); }
        public override Dictionary<int, Guid> GetUniqueIds(Guid type, params int[] nodeId) { throw new NotSupportedException(); }
        public override Tuple<Guid, Guid> GetUniqueIdWithType(int nodeId) { throw new NotSupportedException(); }
        public override bool IsNested { get { return false; } }
        public override bool SessionOpened { get { return false; } }
        public override void Log(string type, string comment) { }
        public override IList<T> Query<T>(string query, Dictionary<string, object> parameters) { throw new NotSupportedException(); }
    }
}
