/*
 * Provides the site folder and in-memory persistence that the item-provider tests run on. The
 * static constructor edits the shipped courier.config into the temp folder once and points
 * Context.Current at that folder. NewContext wraps a new TestPersistence, preloaded with the given
 * items, in an ExecutionContext. The Store subclasses, each marked ItemCrud for TestPersistence,
 * answer retrieve and persist calls from its lists. Provider, Store and QueuedEvents give tests a
 * bound provider and a view of what was persisted, queried and queued.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.ItemProviders.Tests
{
    /// <summary>
    /// A site folder in temp with the shipped config/courier.config, its item-provider switches
    /// turned on (parents, child media types, one ignored data type); the engine's Context maps
    /// ~/ paths to it. Settings is read once per test run, so every test uses this one folder.
    /// </summary>
    public static class TestSite
    {
        /// <summary>
        /// The "N" Guid suffix gives each test run its own folder under the temp path.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "courier-items-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Tests give a property this data type to check that it produces no dependency.
        /// </summary>
        public static readonly Guid IgnoredDataType = new Guid("0cc0eba1-9960-42c9-bf9b-60e150b429ae");

        static TestSite()
        {
            // The config folder must exist before xml.Save writes into it.
            Directory.CreateDirectory(Path.Combine(Root, "config"));
            var xml = new XmlDocument();
            // Reads the courier.config copied beside the test binaries. Load throws if that file
            // is absent.
            xml.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site", "config", "courier.config"));
            // SelectSingleNode returns null when an element is missing, so each edit here assumes
            // the shipped config contains these elements.
            xml.SelectSingleNode("//documentItemProvider/includeParents").InnerText = "true";
            xml.SelectSingleNode("//mediaTypeItemProvider/includeChildMediaTypes").InnerText = "true";
            // The Guid is written in upper case, so matching it depends on a case-insensitive
            // comparison of Guids.
            xml.SelectSingleNode("//mediaTypeItemProvider/ignoredDataTypes").InnerText = IgnoredDataType.ToString().ToUpper();
            xml.Save(Path.Combine(Root, "config", "courier.config"));
            // Set only after the edited config is saved, so the first read of Settings sees the
            // switches.
            Context.Current.BaseDirectory = Root;
        }

        /// <summary>An execution context over an in-memory persistence (the NHibernate one is 013's).</summary>
        public static ExecutionContext NewContext(params Item[] stored)
        {
            // A new persistence per context keeps one test's items and records out of another's.
            var persistence = new TestPersistence();
            persistence.Items.AddRange(stored);
            return new ExecutionContext(Context.Current.Settings, persistence);
        }

        public static T Provider<T>(this ExecutionContext ctx) where T : ItemProvider, new()
        {
            // The new() constraint allows creating the provider here. The initializer binds it to
            // the given context before the test calls Package or Extract.
            return new T { ExecutionContext = ctx };
        }

        /// <summary>
        /// The cast only succeeds for contexts built by NewContext.
        /// </summary>
        public static TestPersistence Store(this ExecutionContext ctx) { return (TestPersistence)ctx.DatabasePersistence; }

        /// <summary>Alias of every event queued in the context, with its stage.</summary>
        public static List<string> QueuedEvents(this ExecutionContext ctx)
        {
            // Walks every EventManagerSystemQueues value and reads that queue for this context's
            // UniqueId. Each event becomes "EventAlias@Queue", for example
            // "PublishDocument@DBTransactionComplete".
            return Enum.GetValues(typeof(EventManagerSystemQueues)).Cast<EventManagerSystemQueues>()
                .SelectMany(q => ctx.Events.Queue.GetQueue(ctx.UniqueId, q.ToString()).Select(e => e.EventAlias + "@" + q)).ToList();
        }
    }

    /// <summary>
    /// Database persistence for the providers' tests: items and nodes held in memory, found by
    /// item id (content types also by alias); what is persisted is recorded.
    /// </summary>
    public class TestPersistence : ItemCrudProvider
    {
        /// <summary>
        /// Items is what retrieval searches. Persisted records each PersistItem call in order.
        /// Nodes pairs node ids with unique ids. Queries holds each query text, and QueryResult is
        /// what every Query call returns.
        /// </summary>
        public readonly List<Item> Items = new List<Item>();
        public readonly List<Item> Persisted = new List<Item>();
        public readonly List<Tuple<int, Guid>> Nodes = new List<Tuple<int, Guid>>();
        public readonly List<string> Queries = new List<string>();
        public List<int> QueryResult = new List<int>();

        public TestPersistence()
        {
            Id = new Guid("{A1C2B3D4-0000-4000-8000-000000000014}");
            Name = "Test persistence";
        }

        /// <summary>
        /// Falls back to 0 or Guid.Empty when no Nodes pair matches. The lookups below throw
        /// NotSupportedException, so a provider that calls them fails the test.
        /// </summary>
        public override int GetNodeId(Guid uniqueId) { var n = Nodes.Find(x => x.Item2 == uniqueId); return n == null ? 0 : n.Item1; }
        public override Guid GetUniqueId(int nodeId) { var n = Nodes.Find(x => x.Item1 == nodeId); return n == null ? Guid.Empty : n.Item2; }
        public override int GetNodeId(Guid uniqueId, Guid type) { throw new NotSupportedException(); }
        public override Guid GetUniqueId(int nodeId, Guid type) { throw new NotSupportedException(); }
        public override Guid GetUniqueId(string name, Guid type) { throw new NotSupportedException(); }
        public override string GetNodeName(Guid uniqueId, Guid type) { throw new NotSupportedException(); }
        public override Dictionary<Guid, int> GetNodeIds(params Guid[] uniqueIds) { throw new NotSupportedException(); }
        public override Dictionary<Guid, int> GetNodeIds(Guid type, params Guid[] uniqueIds) { throw new NotSupportedException(); }
        public override Guid GetUniqueIdFromMediaFile(string filepath) { throw new NotSupportedException(); }
        public override Dictionary<int, Guid> GetUniqueIds(params int[] nodeId) { throw new NotSupportedException(); }
        public override Dictionary<int, Guid> GetUniqueIds(Guid type, params int[] nodeId) { throw new NotSupportedException(); }
        public override Tuple<Guid, Guid> GetUniqueIdWithType(int nodeId) { throw new NotSupportedException(); }
        public override bool IsNested { get { return false; } }
        public override bool SessionOpened { get { return false; } }
        public override void Log(string type, string comment) { }
        /// <summary>
        /// Records the query, then returns QueryResult cast to T. Cast throws InvalidCastException
        /// when T is not int.
        /// </summary>
        public override IList<T> Query<T>(string query, Dictionary<string, object> parameters)
        {
            Queries.Add(query);
            return QueryResult.Cast<T>().ToList();
        }
    }

    public abstract class Store<T> : ItemCrud<T> where T : Item
    {
        private TestPersistence Persistence { get { return (TestPersistence)ExecutionContext.DatabasePersistence; } }
        public override T RetrieveItem(ItemIdentifier itemId)
        {
            // Returns the first item of type T whose id matches, or, for content types, whose
            // Alias matches. For any other item type the ?. makes the alias side null.
            return Persistence.Items.OfType<T>().FirstOrDefault(x => x.ItemId.Id == itemId.Id || (x as ContentTypeBase)?.Alias == itemId.Id);
        }
        /// <summary>
        /// Returns the same instance, so callers can assert Same against the original.
        /// </summary>
        public override T PersistItem(T item) { Persistence.Persisted.Add(item); return item; }
        public override bool DeleteItem(ItemIdentifier itemId) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// One store per item type lets each provider reach TestPersistence through the matching
    /// ItemCrud.
    /// </summary>
    [ItemCrud(typeof(Document), typeof(TestPersistence))] public class DocumentStore : Store<Document> { }
    [ItemCrud(typeof(Blueprint), typeof(TestPersistence))] public class BlueprintStore : Store<Blueprint> { }
    [ItemCrud(typeof(Media), typeof(TestPersistence))] public class MediaStore : Store<Media> { }
    [ItemCrud(typeof(DocumentType), typeof(TestPersistence))] public class DocumentTypeStore : Store<DocumentType> { }
    [ItemCrud(typeof(MediaType), typeof(TestPersistence))] public class MediaTypeStore : Store<MediaType> { }
    [ItemCrud(typeof(MemberType), typeof(TestPersistence))] public class MemberTypeStore : Store<MemberType> { }
    [ItemCrud(typeof(DictionaryItem), typeof(TestPersistence))] public class DictionaryStore : Store<DictionaryItem> { }
    [ItemCrud(typeof(ContentPropertyData), typeof(TestPersistence))] public class PropertyDataStore : Store<ContentPropertyData> { }
    [ItemCrud(typeof(Relation), typeof(TestPersistence))] public class RelationStore : Store<Relation> { }
    [ItemCrud(typeof(DataType), typeof(TestPersistence))] public class DataTypeStore : Store<DataType> { }
}
