/*
 * Ties the classes marked "host" to one HostFixture, and xUnit runs the tests of one collection
 * one after another. EventProviderTests writes rows straight into the host database to make a
 * document type and a document of it. It then fires named events through an execution context's
 * event manager and checks what they change in cmsContentXml, in ContentService or in
 * ApplicationCache.
 */
using System;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.ProviderModel;
using Xunit;
using ExecutionContext = Umbraco.Courier.Core.ExecutionContext;

namespace Umbraco.Courier.RepositoryProviders.Tests
{
    /// <summary>The tests on the stand-in host share one host (ApplicationContext.Current is static).</summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }

    /// <summary>The item event providers acting on the stand-in host.</summary>
    [Collection("host")]
    public class EventProviderTests
    {
        private readonly HostFixture _host;

        public EventProviderTests(HostFixture host)
        {
            // Called before every test.
            TestSite.Init();
            _host = host;
        }

        /// <summary>
        /// Resolved on each use, so it reads the database of whichever host is current at that
        /// moment.
        /// </summary>
        private static global::Umbraco.Core.Persistence.Database Db { get { return ApplicationContext.Current.DatabaseContext.Database; } }

        /// <summary>A document type and a document of it; returns (type key, document key, document id).</summary>
        private Tuple<Guid, Guid, int> Document(string name, bool published)
        {
            var typeId = _host.AddNode(NodeObjectTypes.DocumentType, -1, name + "Type");
            Db.Execute("INSERT INTO cmsContentType (nodeId, alias) VALUES (@0, @1)", typeId, name + "Type");
            var docId = _host.AddNode(NodeObjectTypes.Document, -1, name);
            Db.Execute("INSERT INTO cmsContent (nodeId, contentType) VALUES (@0, @1)", docId, typeId);
            Db.Execute("INSERT INTO cmsDocument (nodeId, published, documentUser, versionId, text, newest) VALUES (@0, @1, 0, @2, @3, 1)", docId, published, Guid.NewGuid(), name);
            return Tuple.Create(Key(typeId), Key(docId), docId);
        }

        /// <summary>
        /// Single throws if the node id has no row.
        /// </summary>
        private static Guid Key(int nodeId) { return Db.Fetch<Guid>("SELECT uniqueID FROM umbracoNode WHERE id = @0", nodeId).Single(); }
        /// <summary>
        /// SingleOrDefault gives null when there is no xml row, which is how an unpublished
        /// document shows.
        /// </summary>
        private static string Xml(int nodeId) { return Db.Fetch<string>("SELECT xml FROM cmsContentXml WHERE nodeId = @0", nodeId).SingleOrDefault(); }
        /// <summary>
        /// Keys are paired with Note.ProviderId; these events act on the id string.
        /// </summary>
        private static ItemIdentifier Id(Guid key) { return new ItemIdentifier(key.ToString(), Note.ProviderId); }

        [Fact]
        public void Publishing_and_unpublishing_a_document_rewrite_its_content_xml()
        {
            var doc = Document("news", false);
            using (var ctx = TestSite.NewContext())
            {
                // Run at once, so the xml and the published flag can be checked right after.
                ctx.Events.ExecuteLocalEvent("PublishDocument", Id(doc.Item2), null, ctx);
                Assert.Contains("nodeName=\"news\"", Xml(doc.Item3));
                Assert.True(ApplicationContext.Current.Services.ContentService.GetById(doc.Item2).Published);

                ctx.Events.ExecuteLocalEvent("UnPublishDocument", Id(doc.Item2), null, ctx);
                Assert.Null(Xml(doc.Item3));
                Assert.False(ApplicationContext.Current.Services.ContentService.GetById(doc.Item2).Published);

                // a document that is not (yet) in the database is passed over
                ctx.Events.ExecuteLocalEvent("PublishDocument", Id(Guid.NewGuid()), null, ctx);
            }
        }

        [Fact]
        public void Rebuilding_the_xml_of_a_document_type_waits_for_the_commit()
        {
            var doc = Document("about", true);
            using (var ctx = TestSite.NewContext())
            {
                var local = RepositoryProviderCollection.Instance.GetDefault(ctx);
                // Only queued: the xml stays null and the queue holds one event until the
                // transaction-complete queue is executed, which runs the event and empties the
                // queue.
                ctx.QueueEvent("RebuildXmlStructuresForDocuments", Id(doc.Item1), queue: EventManagerSystemQueues.Instant);
                Assert.Null(Xml(doc.Item3));
                Assert.Equal(1, ctx.Events.Queue.Count);

                local.ExecuteQueue(EventManagerSystemQueues.DBTransactionComplete.ToString());
                Assert.Contains("nodeName=\"about\"", Xml(doc.Item3));
                Assert.Equal(0, ctx.Events.Queue.Count);
            }
        }

        [Fact]
        public void Cache_events_clear_the_host_caches()
        {
            var cache = ApplicationContext.Current.ApplicationCache;
            // The factory returns null, so a key that was cleared reads as null, while a key that
            // is still cached returns its stored value.
            Func<string, object> read = key => cache.RuntimeCache.GetCacheItem<object>(key, () => null, TimeSpan.FromMinutes(1));
            cache.RuntimeCache.GetCacheItem<object>("UmbracoDictionaryCache", () => "words", TimeSpan.FromMinutes(1));
            cache.RuntimeCache.GetCacheItem<object>("UmbracoLanguageCache", () => "en", TimeSpan.FromMinutes(1));
            using (var ctx = TestSite.NewContext())
            {
                // Clears the dictionary key only; the language key keeps "en".
                ctx.Events.ExecuteLocalEvent("ClearDictionaryCache", new ItemIdentifier("5", Note.ProviderId), null, ctx);
                Assert.Null(read("UmbracoDictionaryCache"));
                Assert.Equal("en", read("UmbracoLanguageCache"));

                cache.IsolatedRuntimeCache.GetOrCreateCache<IContent>().GetCacheItem<object>("doc-1", () => "doc", TimeSpan.FromMinutes(1));
                // Clears the language key in the runtime cache as well as the entry in the
                // isolated IContent cache.
                ctx.Events.ExecuteLocalEvent("ClearInternalDataCache", null, null, ctx);
                Assert.Null(read("UmbracoLanguageCache"));
                Assert.Null(cache.IsolatedRuntimeCache.GetOrCreateCache<IContent>().GetCacheItem<object>("doc-1", () => null, TimeSpan.FromMinutes(1)));
            }
        }
    }
}
