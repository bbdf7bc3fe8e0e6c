/*
 * Builds the shared environment for the repository tests: one temporary site folder holding the
 * shipped courier.config, and execution contexts over a persistence provider that records its
 * session calls. It also defines a note item type, with an item provider and an event provider
 * backed by static in-memory state. Packing copies a stored note and turns its file into a
 * resource. Extraction writes the note back to the store and queues the RecordTest event, which
 * RecordingEventProvider then records. The static stores are shared by every test, so access to
 * them is locked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;

namespace Umbraco.Courier.RepositoryProviders.Tests
{
    /// <summary>
    /// A site folder in temp with the shipped config/courier.config; the engine maps ~/ paths to
    /// it (no HttpContext). Settings are read once per run, so every test uses this one folder.
    /// </summary>
    public static class TestSite
    {
        /// <summary>
        /// A fresh folder name for each test run, so separate runs never share a site folder.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "courier-repo-site-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs once per run; File.Copy throws if the shipped config is not in the test output's
        /// site/config folder.
        /// </summary>
        static TestSite()
        {
            Directory.CreateDirectory(Path.Combine(Root, "config"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site", "config", "courier.config"),
                Path.Combine(Root, "config", "courier.config"));
            Context.Current.BaseDirectory = Root;
        }

        /// <summary>
        /// Calling this forces the static constructor to run before a test uses the site.
        /// </summary>
        public static void Init() { }

        public static string Revisions
        {
            get { return Context.Current.MapPath(Settings.revisionsPath); }
        }

        public static ExecutionContext NewContext()
        {
            // Each call builds a new context with its own TestPersistence, so Calls starts empty
            // for each context.
            return new ExecutionContext(Context.Current.Settings, new TestPersistence());
        }
    }

    /// <summary>
    /// Database persistence for the tests: records the session calls, and looks node ids up in the
    /// host's umbracoNode table when a host is running (the real provider is 013's).
    /// </summary>
    public class TestPersistence : ItemCrudProvider
    {
        /// <summary>
        /// Session calls in the order they happen, such as open, begin, commit and close, for tests
        /// to assert on.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        private bool _open;

        public TestPersistence()
        {
            Id = new Guid("{A1C2B3D4-0000-4000-8000-000000000004}");
            Name = "Test persistence";
        }

        public override void Initialize(string key) { Calls.Add("init"); }
        public override void OpenSession(string key) { Calls.Add("open"); _open = true; }
        public override void BeginTransaction(string key) { Calls.Add("begin"); }
        public override void CommitTransaction(string key) { Calls.Add("commit"); }
        public override void Rollback(string key) { Calls.Add("rollback"); }
        /// <summary>
        /// Clearing _open here is what makes SessionOpened false again after a close.
        /// </summary>
        public override void CloseSession(string key) { Calls.Add("close"); _open = false; }
        public override bool SessionOpened { get { return _open; } }

        /// <summary>
        /// Reads umbracoNode in the current host's database; FirstOrDefault yields 0 when no node
        /// matches.
        /// </summary>
        public override int GetNodeId(Guid uniqueId, Guid type)
        {
            return global::Umbraco.Core.ApplicationContext.Current.DatabaseContext.Database.Fetch<int>(
                "SELECT id FROM umbracoNode WHERE uniqueID = @0 AND nodeObjectType = @1", uniqueId, type).FirstOrDefault();
        }
        public override int GetNodeId(Guid uniqueId)
        {
            return global::Umbraco.Core.ApplicationContext.Current.DatabaseContext.Database.Fetch<int>(
                "SELECT id FROM umbracoNode WHERE uniqueID = @0", uniqueId).FirstOrDefault();
        }
        public override Guid GetUniqueId(int nodeId) { throw new NotSupportedException(); }
        public override Guid GetUniqueId(int nodeId, Guid type) { throw new NotSupportedException(); }
        public override Guid GetUniqueId(string name, Guid type) { throw new NotSupportedException(); }
        public override string GetNodeName(Guid uniqueId, Guid type) { throw new NotSupportedException(); }
        public override Dictionary<Guid, int> GetNodeIds(params Guid[] uniqueIds) { throw new NotSupportedException(); }
        public override Dictionary<Guid, int> GetNodeIds(Guid type, params Guid[] uniqueIds) { throw new NotSupportedException(); }
        /// <summary>
        /// Returns Guid.Empty rather than throwing, so media file lookups find no node.
        /// </summary>
        public override Guid GetUniqueIdFromMediaFile(string filepath) { return Guid.Empty; }
        public override Dictionary<int, Guid> GetUniqueIds(params int[] nodeId) { throw new NotSupportedException(); }
        public override Dictionary<int, Guid> GetUniqueIds(Guid type, params int[] nodeId) { throw new NotSupportedException(); }
        public override Tuple<Guid, Guid> GetUniqueIdWithType(int nodeId) { throw new NotSupportedException(); }
        public override bool IsNested { get { return false; } }
        public override void Log(string type, string comment) { }
        public override IList<T> Query<T>(string query, Dictionary<string, object> parameters) { throw new NotSupportedException(); }
    }

    /// <summary>A note with an optional site file; notes may depend on other notes.</summary>
    public class Note : Item
    {
        public static readonly Guid ProviderId = new Guid("{A1C2B3D4-0000-4000-8000-0000000004AA}");

        /// <summary>
        /// XmlSerializer, which HandleDeserialize uses, needs this parameterless constructor.
        /// </summary>
        public Note() { }
        public Note(string id, string text, params string[] dependsOn) : base(new ItemIdentifier(id, ProviderId))
        {
            Name = id;
            Text = text;
            // Each dependency id becomes an identifier under the note provider; for example, new
            // Note("a", "t", "b") depends on (b, Note.ProviderId).
            foreach (var d in dependsOn)
                Dependencies.Add(new ItemIdentifier(d, ProviderId));
        }

        public string Text { get; set; }
        public string File { get; set; }
    }

    /// <summary>
    /// Item provider of the tests: the notes of this "site" live in <see cref="Store"/>; a note's
    /// file is a resource. Extraction queues a recorded event on the deployment's last stage.
    /// </summary>
    public class NoteProvider : ItemProvider
    {
        public static readonly Dictionary<string, Note> Store = new Dictionary<string, Note>();
        /// <summary>
        /// When set, extracting the note with this id throws InvalidOperationException.
        /// </summary>
        public static string FailOn;

        public NoteProvider()
        {
            Id = Note.ProviderId;
            Name = "Notes";
            ExtractionDirectory = "notes";
        }

        /// <summary>
        /// Returns null for an id the store lacks. Otherwise it returns a new Note rebuilt from the
        /// stored one, with its file, if any, as a resource packaged from and extracted to the same
        /// path.
        /// </summary>
        public override Item HandlePack(ItemIdentifier id)
        {
            Note stored;
            // Store is static and shared by all tests, so each read and write takes its lock.
            lock (Store)
                if (!Store.TryGetValue(id.Id, out stored))
                    return null;
            var note = new Note(stored.ItemId.Id, stored.Text, stored.Dependencies.Select(d => d.ItemId.Id).ToArray()) { File = stored.File };
            if (note.File != null)
                note.Resources.Add(new Resource { Name = Path.GetFileName(note.File), PackageFromPath = note.File, ExtractToPath = note.File, TemporaryStoragePath = note.File });
            return note;
        }

        public override Item HandleExtract(Item item)
        {
            if (item.ItemId.Id == FailOn)
                throw new InvalidOperationException("cannot store " + FailOn);
            var note = (Note)item;
            lock (Store)
                Store[note.ItemId.Id] = note;
            // The alias matches RecordingEventProvider, which adds this note's id to Ran when the
            // queued event runs.
            ExecutionContext.QueueEvent("RecordTest", note.ItemId);
            return note;
        }

        public override Item HandleDeserialize(ItemIdentifier id, byte[] byteArray)
        {
            using (var stream = new MemoryStream(byteArray))
                return (Note)new XmlSerializer(typeof(Note)).Deserialize(stream);
        }

        /// <summary>
        /// Lists every stored note as a system item, taking the lock because tests change the
        /// store.
        /// </summary>
        public override List<SystemItem> AvailableSystemItems()
        {
            lock (Store)
                return Store.Values.Select(n => new SystemItem { ItemId = n.ItemId, Name = n.Name }).ToList();
        }
    }

    /// <summary>Records the events it runs.</summary>
    public class RecordingEventProvider : ItemEventProvider
    {
        public static readonly List<string> Ran = new List<string>();
        public override string Alias { get { return "RecordTest"; } }
        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            // A null item id is recorded as "-".
            lock (Ran) Ran.Add(itemId == null ? "-" : itemId.Id);
        }
    }
}
