/*
 * Runs the local repository provider against a Note item provider whose items live in
 * NoteProvider.Store, a static dictionary written under a lock. PackagePage stores "page", which
 * depends on "tpl", points tpl at a CSS file and packages page into a revision named by the
 * calling test. The deploy, failure and compare tests then read their own revision back.
 * Extraction tests pass a TestPersistence to record the order of session calls. The remaining
 * tests call the provider directly for hashes, existence, resource paths, committing a hand-built
 * revision and disposal.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Comparison;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Extraction;
using Umbraco.Courier.Core.Packaging;
using Umbraco.Courier.Core.ProviderModel;
using Xunit;

namespace Umbraco.Courier.RepositoryProviders.Tests
{
    [Collection("site")]
    public class LocalRepositoryProviderTests
    {
        /// <summary>
        /// Called before every test in the "site" collection.
        /// </summary>
        public LocalRepositoryProviderTests() { TestSite.Init(); }

        private static ItemIdentifier Id(string id) { return new ItemIdentifier(id, Note.ProviderId); }

        private static void SiteFile(string path, string text)
        {
            var file = Context.Current.MapPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        private static string ReadSiteFile(string path)
        {
            return File.ReadAllText(Context.Current.MapPath(path));
        }

        /// <summary>Packages "page" (which needs "tpl" with its stylesheet) into a local revision.</summary>
        private static void PackagePage(string alias)
        {
            // Both entries are set under one lock because Store is static and shared by every
            // test.
            lock (NoteProvider.Store)
            {
                // The CSS file is named after the revision alias, so each test's revision carries
                // its own resource.
                NoteProvider.Store["tpl"] = new Note("tpl", "template") { File = "/css/" + alias + ".css" };
                NoteProvider.Store["page"] = new Note("page", "home page", "tpl");
            }
            // Written before packaging so its bytes are read into the revision's resources.
            SiteFile("/css/" + alias + ".css", "body{}");
            using (var ctx = TestSite.NewContext())
            {
                var local = RepositoryProviderCollection.Instance.GetDefault(ctx);
                // Source and destination wrap the same provider object.
                using (var packaging = new RevisionPackaging(ctx, new Repository(local), new Repository(local), alias))
                {
                    // Only page is queued; tpl and its CSS file come in as its dependencies, as
                    // the next test checks.
                    packaging.AddToQueue(Id("page"));
                    packaging.Package();
                }
            }
        }

        [Fact]
        public void Packaging_writes_the_items_with_dependencies_and_resources_into_the_revision_folder()
        {
            PackagePage("rev-package");
            var folder = Path.Combine(TestSite.Revisions, "rev-package");
            Assert.True(File.Exists(Path.Combine(folder, "revision", "notes", "page.courier")));
            Assert.True(File.Exists(Path.Combine(folder, "revision", "notes", "tpl.courier")));
            Assert.Equal("body{}", File.ReadAllText(Path.Combine(folder, "resources", "css", "rev-package.css")));
            Assert.True(File.Exists(Path.Combine(folder, "queue.xml")));

            using (var ctx = TestSite.NewContext())
            {
                var local = RepositoryProviderCollection.Instance.GetDefault(ctx);
                Assert.Contains("rev-package", local.GetAvailableRevisions());
                var revision = local.GetRevision("rev-package");
                // Sorted, so the order in which the revision lists items does not matter.
                Assert.Equal(new[] { "page", "tpl" }, revision.RevisionCollection.Values.Select(x => x.ItemId.Id).OrderBy(x => x));
                // The resource is keyed by its site path.
                Assert.True(revision.ResourceCollection.ContainsKey("/css/rev-package.css"));
            }
        }

        [Fact]
        public void Deploying_a_revision_persists_its_items_writes_its_files_and_runs_the_queued_events()
        {
            PackagePage("rev-deploy");
            // The store, the CSS file and the record of events are all cleared, so anything found
            // afterwards came from deploying the revision.
            lock (NoteProvider.Store) NoteProvider.Store.Clear();
            File.Delete(Context.Current.MapPath("/css/rev-deploy.css"));
            RecordingEventProvider.Ran.Clear();

            var persistence = new TestPersistence();
            // TestPersistence records each session call the extraction makes.
            using (var ctx = new ExecutionContext(Context.Current.Settings, persistence))
            {
                var local = RepositoryProviderCollection.Instance.GetDefault(ctx);
                using (var extraction = new RevisionExtraction(ctx, new Repository(local), new Repository(local), "rev-deploy"))
                    extraction.Extract();
            }

            Assert.Equal("home page", NoteProvider.Store["page"].Text);
            Assert.Equal("template", NoteProvider.Store["tpl"].Text);
            Assert.Equal("body{}", ReadSiteFile("/css/rev-deploy.css"));
            // The exact order of a successful deployment's session calls, with a single commit.
            Assert.Equal(new[] { "init", "open", "begin", "commit", "close" }, persistence.Calls);
            // An event ran for each of the two items; their order is not fixed.
            Assert.Equal(new[] { "page", "tpl" }, RecordingEventProvider.Ran.OrderBy(x => x));
        }

        [Fact]
        public void A_failing_item_rolls_the_deployment_back()
        {
            PackagePage("rev-fail");
            var persistence = new TestPersistence();
            // Makes persisting tpl throw an ApplicationException; it is reset in finally because
            // the field is static and would break later tests.
            NoteProvider.FailOn = "tpl";
            try
            {
                lock (NoteProvider.Store) NoteProvider.Store.Clear();
                using (var ctx = new ExecutionContext(Context.Current.Settings, persistence))
                {
                    var local = RepositoryProviderCollection.Instance.GetDefault(ctx);
                    using (var extraction = new RevisionExtraction(ctx, new Repository(local), new Repository(local), "rev-fail"))
                        Assert.Throws<ApplicationException>(() => extraction.Extract());
                }
            }
            finally
            {
                NoteProvider.FailOn = null;
            }
            // The failed deployment called rollback and never commit.
            Assert.Contains("rollback", persistence.Calls);
            Assert.DoesNotContain("commit", persistence.Calls);
        }

        [Fact]
        public void Comparing_a_revision_with_the_site_reports_changed_and_missing_items()
        {
            PackagePage("rev-compare");
            lock (NoteProvider.Store)
            {
                // After packaging, page is edited on the site and tpl is removed, giving one
                // changed item and one missing item.
                NoteProvider.Store["page"] = new Note("page", "edited", "tpl");
                NoteProvider.Store.Remove("tpl");
            }
            using (var ctx = TestSite.NewContext())
            {
                var local = RepositoryProviderCollection.Instance.GetDefault(ctx);
                var pageInRevision = (Note)local.GetRevision("rev-compare").RevisionCollection.Values.Single(x => x.ItemId.Id == "page").Deserialize(ctx);
                // Comparing the revision's copy of page with the site returns at least one
                // difference.
                Assert.NotEmpty(local.Compare(pageInRevision));

                using (var comparison = new RevisionComparison(ctx, new Repository(local), new Repository(local), "rev-compare"))
                {
                    var result = comparison.Compare();
                    // A missing item has an empty destination hash, as Hash returns for an absent
                    // id.
                    Assert.Equal("", result[Id("tpl").ToString()].DestinationHash);
                    // The hash is taken from content: a new Note with the same values hashes the
                    // same as the stored one.
                    Assert.Equal(new Note("page", "edited", "tpl").GetHash(), result[Id("page").ToString()].DestinationHash);
                }
            }
        }

        [Fact]
        public void Hashes_and_existence_follow_the_site()
        {
            lock (NoteProvider.Store) NoteProvider.Store["hashed"] = new Note("hashed", "x");
            SiteFile("/scripts/a.js", "a();");
            using (var ctx = TestSite.NewContext())
            {
                var local = RepositoryProviderCollection.Instance.GetDefault(ctx);
                Assert.True(local.Exists(Id("hashed")));
                Assert.False(local.Exists(Id("absent")));
                // An unknown provider id gives false rather than an exception.
                Assert.False(local.Exists(new ItemIdentifier("x", Guid.NewGuid()))); // no such provider
                Assert.Equal("", local.Hash(Id("absent")));
                // An item's hash on the site equals the hash of its packaged form.
                Assert.Equal(local.Package(Id("hashed")).GetHash(), local.Hash(Id("hashed")));

                var script = new Resource { ExtractToPath = "/scripts/a.js", ResourceContents = Encoding.UTF8.GetBytes("a();") };
                // A resource's hash is taken from its bytes, so the site file "a();" hashes like a
                // Resource built with the same UTF-8 bytes.
                Assert.Equal(script.GetHash(), local.Hash(script));
                Assert.Equal("", local.Hash(new Resource { ExtractToPath = "/scripts/none.js" }));

                var missing = new Resource { ExtractToPath = "/scripts/none.js" };
                // A missing file gives null contents and marks the passed resource NotFound.
                Assert.Null(local.GetResourceContents(null, null, missing));
                Assert.True(missing.NotFound);
            }
        }

        [Fact]
        public void Stored_resources_stay_inside_the_revision_folder()
        {
            using (var ctx = TestSite.NewContext())
            {
                var local = RepositoryProviderCollection.Instance.GetDefault(ctx);
                // With an empty ExtractToPath, "../notes.txt" is resolved against the resources
                // folder and lands at the revision folder's root.
                local.SaveResourceContents(null, null, new Resource { ExtractToPath = "", TemporaryStoragePath = "../notes.txt", ResourceContents = Encoding.UTF8.GetBytes("n") }, "rev-paths");
                // A resource with no contents is stored as a zero-length file, and HasResourceData
                // still reports it.
                local.SaveResourceContents(null, null, new Resource { ExtractToPath = "/a.txt", TemporaryStoragePath = "/a.txt" }, "rev-paths");
                Assert.Equal("n", File.ReadAllText(Path.Combine(TestSite.Revisions, "rev-paths", "notes.txt")));
                Assert.Equal(0, new FileInfo(Path.Combine(TestSite.Revisions, "rev-paths", "resources", "a.txt")).Length);
                Assert.True(local.HasResourceData(null, null, new Resource { ExtractToPath = "/a.txt", TemporaryStoragePath = "/a.txt" }, "rev-paths"));
                // "../../escape.txt" would lead out of the revision folder, and the provider
                // throws instead of writing it.
                Assert.Throws<UnauthorizedAccessException>(() =>
                    local.SaveResourceContents(null, null, new Resource { ExtractToPath = "", TemporaryStoragePath = "../../escape.txt" }, "rev-paths"));
            }
        }

        [Fact]
        public void A_committed_revision_is_stored_with_its_files_and_reported_file_by_file()
        {
            // The item's file content is the XML of a Note, with its id and provider id inside.
            var itemXml = "<Note>\n  <Name>home</Name>\n  <ItemId>\n    <Id>home</Id>\n    <ProviderId>" + Note.ProviderId + "</ProviderId>\n  </ItemId>\n</Note>";
            var revision = new Revision { Name = "rev-commit" };
            revision.RevisionCollection.Add("notes/home.courier", new RevisionItem { FilePath = "notes/home.courier", FileContent = Encoding.UTF8.GetBytes(itemXml) });
            revision.ResourceCollection.Add("/css/a.css", new ResourceItem { FilePath = "/css/a.css", FileContent = Encoding.UTF8.GetBytes("a{}") });
            // A key that points one level above resources; the reload below keeps this key.
            revision.ResourceCollection.Add("../manifest.xml", new ResourceItem { FilePath = "../manifest.xml", FileContent = Encoding.UTF8.GetBytes("<manifest/>") });
            revision.VirtualResourceCollection.Add("/media/1/v.txt", new ResourceItem { FilePath = "/media/1/v.txt", FileContent = Encoding.UTF8.GetBytes("v"), Virtual = true });

            using (var ctx = TestSite.NewContext())
            {
                var local = RepositoryProviderCollection.Instance.GetDefault(ctx);
                var reported = 0;
                local.RevisionItemCommitted += (s, e) => reported++;
                local.RevisionResourceCommitted += (s, e) => reported++;
                local.CommitRevision(revision);
                // Four events for four stored entries: one item, two resources and one virtual
                // resource.
                Assert.Equal(4, reported);

                var loaded = local.GetRevision("rev-commit");
                Assert.Equal("home", loaded.RevisionCollection.Values.Single().ItemId.Id);
                Assert.Equal("a{}", Encoding.UTF8.GetString(loaded.ResourceCollection["/css/a.css"].FileContent));
                Assert.True(loaded.ResourceCollection.ContainsKey("../manifest.xml"));
                Assert.True(loaded.VirtualResourceCollection["/media/1/v.txt"].Virtual);
                // the item file as extraction reads it
                Assert.Equal(itemXml, Encoding.UTF8.GetString(local.GetResourceContents(new ItemIdentifier("home", Note.ProviderId), null, new Resource { ExtractToPath = "" }, "rev-commit")));
            }
        }

        [Fact]
        public void Dispose_closes_an_open_session_once()
        {
            var persistence = new TestPersistence();
            using (var ctx = new ExecutionContext(Context.Current.Settings, persistence))
            {
                var local = RepositoryProviderCollection.Instance.GetDefault(ctx);
                // An open session stays open until the provider is disposed.
                local.OpenSession(local.SessionKey);
                Assert.True(local.HasOpenSession());
                local.Dispose();
                local.Dispose();
            }
            // Disposing twice, and the context's own disposal after it, still records only one
            // close.
            Assert.Equal(1, persistence.Calls.Count(c => c == "close"));
        }
    }
}
