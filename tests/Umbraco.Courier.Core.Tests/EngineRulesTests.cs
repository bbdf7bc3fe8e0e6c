/*
 * Tests engine-wide rules on the site prepared by TestSite.Init: settings read from the site's
 * configuration, round trips of revision storage and manifests, the event queue and the licence
 * check. RecordingEventProvider is found by the engine's provider scan under the alias RecordTest.
 * It appends each event's item id to a shared static list, which the event test clears and then
 * reads to see which events ran and in what order. Each test that needs a context opens its own
 * and disposes it at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Umbraco.Courier.Core.Collections.Manifests;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Licensing;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Storage;
using Xunit;

namespace Umbraco.Courier.Core.Tests
{
    /// <summary>Records the events it runs (found by the engine's provider scan).</summary>
    public class RecordingEventProvider : ItemEventProvider
    {
        /// <summary>
        /// The list is static and shared by every context, so a test that queues RecordTest events
        /// must clear it first. The lock guards appends from whichever thread runs the event.
        /// </summary>
        public static readonly List<string> Ran = new List<string>();
        public override string Alias { get { return "RecordTest"; } }
        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            // A null item id is recorded as a dash, so events queued without an item still show up
            // in the list.
            lock (Ran) Ran.Add(itemId == null ? "-" : itemId.Id);
        }
    }

    public class EngineRulesTests
    {
        public EngineRulesTests() { TestSite.Init(); }

        [Fact]
        public void Settings_come_from_the_sites_courier_config()
        {
            var root = TestSite.Root;
            Assert.Equal("~/App_Data/courier/revisions", Settings.revisionsPath);
            // The configured virtual path maps under the test site's root, so revisions are stored
            // in App_Data/courier/revisions of that site.
            Assert.Equal(Path.Combine(root, "App_Data", "courier", "revisions"), TestSite.Revisions);
            Assert.Equal(OverwriteMode.Compare, Settings.OverwriteItems);
            Assert.Equal(100, Settings.BatchSize);
            Assert.Contains("127.0.0.1", Settings.AllowedIPs);
            Assert.Equal("e0474ca8-e73b-11df-9492-0800200c9a66", Settings.standardDatabasePersistenceProvider);
            Assert.Equal("true", Context.Current.Settings.GetItemProviderConfigurationKeys("fileItemProvider")["ignoreSystemDlls"]);
            // the configured remote repository's provider comes with 004; until it is in bin/ the
            // repository is left out instead of failing the list
            using (var ctx = TestSite.NewContext())
                Assert.Empty(new RepositoryStorage(ctx).GetAll());
        }

        [Fact]
        public void A_revision_saved_to_storage_loads_back_with_items_and_resources()
        {
            // This is the serialized form of a Note with the id home. Storage reads items back
            // from this XML, so the provider id must be Note's for the loaded identifier to equal
            // the one built below.
            var itemXml = "<Note>\n  <Name>home</Name>\n  <ItemId>\n    <Id>home</Id>\n    <ProviderId>" + Note.ProviderId + "</ProviderId>\n  </ItemId>\n</Note>";
            var revision = new Revision
            {
                Name = "roundtrip",
                RevisionCollection = new SerializableDictionary<string, RevisionItem>
                {
                    { "missing/gone.courier", new RevisionItem { FilePath = "missing/gone.courier" } }, // no content: skipped
                    { "notes/home.courier", new RevisionItem { FilePath = "notes/home.courier", FileContent = Encoding.UTF8.GetBytes(itemXml) } }
                },
                ResourceCollection = new SerializableDictionary<string, ResourceItem>
                {
                    { "/css/site.css", new ResourceItem { FilePath = "/css/site.css", FileContent = Encoding.UTF8.GetBytes("body{}") } }
                },
                VirtualResourceCollection = new SerializableDictionary<string, ResourceItem>
                {
                    { "/media/1/a.txt", new ResourceItem { FilePath = "/media/1/a.txt", FileContent = Encoding.UTF8.GetBytes("v"), Virtual = true } }
                }
            };
            using (var ctx = TestSite.NewContext())
            {
                var storage = new RevisionStorage(ctx);
                storage.Save(revision, "roundtrip");
                Assert.Contains("roundtrip", storage.GetAllLocalRevisions());

                // Loads by revision name and folder name, which are the same here. Only the item
                // that has content is loaded back, so Single also proves that the empty entry was
                // skipped.
                var loaded = storage.GetFromDirectory("roundtrip", "roundtrip");
                var item = loaded.RevisionCollection.Values.Single();
                Assert.Equal(new ItemIdentifier("home", Note.ProviderId), item.ItemId);
                Assert.Equal("body{}", Encoding.UTF8.GetString(loaded.ResourceCollection["/css/site.css"].FileContent));
                Assert.True(loaded.VirtualResourceCollection["/media/1/a.txt"].Virtual);
                // Virtual resources load into their own collection and are not mixed into the
                // plain resources.
                Assert.False(loaded.ResourceCollection.ContainsKey("/media/1/a.txt"));
            }
        }

        [Fact]
        public void The_manifest_round_trips_and_is_created_where_it_is_read()
        {
            var folder = Path.Combine(TestSite.Revisions, "manifest-rt");
            Directory.CreateDirectory(folder);
            var manifest = new RevisionManifest { Description = "release 1", UniqueIdentifier = Guid.NewGuid() };
            manifest.Add(new Umbraco.Courier.Core.Collections.Manifests.Item { Id = "home", ProviderId = Note.ProviderId });
            manifest.Save(Path.Combine(folder, "manifest.xml"));

            var loaded = RevisionManifest.Load(Path.Combine(folder, "manifest.xml"));
            Assert.Equal("release 1", loaded.Description);
            Assert.Equal(manifest.UniqueIdentifier, loaded.UniqueIdentifier);
            Assert.Equal("home", loaded.Providers.Single(p => p.Id == Note.ProviderId).Items.Single().Id);

            // a revision whose folder differs from its name gets its manifest in its folder
            var other = new Revision { Name = "shown-name", Directory = "manifest-dir" };
            // Only the folder named by Directory is created. Reading Manifest then writes
            // manifest.xml there and does not create a folder under the display name.
            Directory.CreateDirectory(Path.Combine(TestSite.Revisions, "manifest-dir"));
            Assert.NotNull(other.Manifest);
            Assert.True(File.Exists(Path.Combine(TestSite.Revisions, "manifest-dir", "manifest.xml")));
            Assert.False(Directory.Exists(Path.Combine(TestSite.Revisions, "shown-name")));
        }

        [Fact]
        public void Queued_events_run_at_their_stage_and_instant_ones_at_once()
        {
            using (var ctx = TestSite.NewContext())
            {
                // The list is static and keeps entries from earlier tests, so it is cleared here.
                RecordingEventProvider.Ran.Clear();
                // Instant events run inside QueueEvent itself, so "now" is already recorded before
                // any stage is executed.
                ctx.QueueEvent("RecordTest", new ItemIdentifier("now", Note.ProviderId), queue: EventManagerSystemQueues.Instant);
                ctx.QueueEvent("RecordTest", new ItemIdentifier("publish", Note.ProviderId), queue: EventManagerSystemQueues.Dependancy | EventManagerSystemQueues.Managable);
                ctx.QueueEvent("RecordTest", new ItemIdentifier("cache", Note.ProviderId), queue: EventManagerSystemQueues.BackOfficeBeforeInstall);
                // With no queue given, the event waits for a later stage; the expected order below
                // puts it last.
                ctx.QueueEvent("RecordTest", new ItemIdentifier("last", Note.ProviderId));
                // An alias that no provider answers to is accepted without an error and runs
                // nothing.
                ctx.QueueEvent("NoSuchEvent");
                Assert.Equal(new[] { "now" }, RecordingEventProvider.Ran);

                // Runs the four stages in deployment order. The expected list below has the
                // before-install event first, then the dependency event, then the default one, and
                // the queue is empty afterwards.
                foreach (var stage in new[] { EventManagerSystemQueues.ExtractionComplete, EventManagerSystemQueues.PostProcessingComplete,
                    EventManagerSystemQueues.DBTransactionComplete, EventManagerSystemQueues.DeploymentComplete })
                    ctx.Events.ExecuteLocalQueue(ctx.UniqueId, stage.ToString(), ctx);
                Assert.Equal(new[] { "now", "cache", "publish", "last", }, RecordingEventProvider.Ran);
                Assert.Equal(0, ctx.Events.Queue.Count);
            }
        }

        [Fact]
        public void The_licence_gate_holds_in_a_request_and_outside_one_answers_as_written()
        {
            // The test starts with no current request, so the first three checks take the path
            // used outside a request.
            Assert.Null(HttpContext.Current);
            Assert.True(InfralutionLicensing.IsValid());
            Assert.True(InfralutionLicensing.IsInvalid());
            Assert.False(InfralutionLicensing.IsTrial());

            // A minimal request for the site root makes HttpContext.Current non-null, which
            // switches the licence checks to the in-request path. The finally block resets it so
            // later tests run without a request.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            try
            {
                // no licence file: the product is not licensed
                Assert.False(InfralutionLicensing.IsValid());
                // Inside a request, with no licence file, IsInvalid throws instead of returning a
                // value.
                Assert.Throws<Umbraco.Licensing.Exceptions.InvalidLicenseException>(() => InfralutionLicensing.IsInvalid());
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
