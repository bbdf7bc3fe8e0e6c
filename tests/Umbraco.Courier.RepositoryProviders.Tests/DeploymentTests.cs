/*
 * Runs a full deployment between two environments held by TwoEnvironments. Seed builds settings
 * and content on A through persisters and writes three site files. Package queues the selected
 * items into a RevisionPackaging that writes a local revision. Deploy then deletes those site
 * files and runs Extract into B, so B's copies can only come from the revision. Seeding and the
 * first deployment run once, lazily, when a test first reads _site; the tests read the revision
 * back with RevisionItems and compare A with B. The rollback test packages its own revision and
 * checks that an interrupted extraction leaves none of its rows in B.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Collections;
using Umbraco.Courier.Core.Comparison;
using Umbraco.Courier.Core.Extraction;
using Umbraco.Courier.Core.Packaging;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.ItemProviders.Entities;
using Umbraco.Courier.ItemProviders.ItemProviders.Entities;
using Xunit;
using ExecutionContext = Umbraco.Courier.Core.ExecutionContext;
using File = System.IO.File;

namespace Umbraco.Courier.RepositoryProviders.Tests
{
    /// <summary>
    /// End to end, as the program joins it: items made on environment A through 013's persisters,
    /// packaged by the engine through 014's item providers (and 008's resolvers) and the local
    /// repository provider into a revision folder, deployed from there into environment B, then
    /// compared with B; a deployment failing midway leaves nothing in B.
    /// </summary>
    [Collection("host")]
    public class DeploymentTests
    {
        /// <summary>
        /// Static because xUnit makes a new instance of the class for each test; only a static
        /// field lets the environments be built once and shared by all four tests.
        /// </summary>
        private static TwoEnvironments _envs;
        // made, packaged and deployed once for the tests of this class (a failure is kept, not retried)
        private static Lazy<Site> _deployed;
        /// <summary>
        /// Reading this property is what runs Seed and Deploy, so a test that never reads it, such
        /// as the rollback test, does not trigger the e2e deployment.
        /// </summary>
        private Site _site { get { return _deployed.Value; } }

        private TwoEnvironments.Env A { get { return _envs.A; } }
        private TwoEnvironments.Env B { get { return _envs.B; } }

        /// <summary>
        /// xUnit passes in the HostFixture of the "host" collection; only the first instance finds
        /// _envs null and builds the environments and the Lazy, and later instances reuse both.
        /// </summary>
        public DeploymentTests(HostFixture host)
        {
            if (_envs == null)
            {
                _envs = new TwoEnvironments(host);
                // The lambda runs only on the first _deployed.Value; it reaches A and B only
                // through the static _envs, so which instance created it does not matter.
                _deployed = new Lazy<Site>(() => Deploy(Seed(), "e2e"));
            }
        }

        /// <summary>
        /// What Seed hands to the tests: the identifiers packaging starts from, plus the persisted
        /// items whose keys later tests use to look things up on B.
        /// </summary>
        private class Site
        {
            public readonly List<ItemIdentifier> Selected = new List<ItemIdentifier>();
            public Document Home;
            public DictionaryItem Title;
            public DocumentType PageType;
            public DataType TextType;
        }

        /// <summary>
        /// File bodies written on A and compared exactly after packaging, in the revision's
        /// resources folder, and after deploying, on the site.
        /// </summary>
        private const string Master = "<%@ Master Language=\"C#\" %><h1>E2E</h1>";
        private const string Latest = "@* latest pages *@";

        /// <summary>
        /// Pairs any key with an item provider id through ToString; a Guid becomes its string form
        /// and a culture alias such as "da-DK" stays as it is.
        /// </summary>
        private static ItemIdentifier Id(object id, Guid provider) { return new ItemIdentifier(id.ToString(), provider); }

        /// <summary>
        /// Maps the path against the current Context and creates missing folders first, because
        /// File.WriteAllText fails when the directory does not exist; both "~/..." and "/..." paths
        /// are passed in.
        /// </summary>
        private static void SiteFile(string path, string text)
        {
            var file = Context.Current.MapPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        /// <summary>Settings and content on A, made through the persisters.</summary>
        private Site Seed()
        {
            var s = new Site();
            // The lambda has to return a value, hence the 0 at its end; the persisted items are
            // kept in s instead.
            A.Run(p =>
            {
                // Persisted first so its UniqueId can be the data type's ParentContainerId; it is
                // never selected, and test one still expects a DataTypeContainer in the revision.
                var folder = p.PersistItem(new DataTypeContainer { Name = "E2E editors", UniqueId = Guid.NewGuid() });
                // Persisted before the document type and the media type, because both of their
                // properties point at s.TextType.UniqueID.
                s.TextType = p.PersistItem(new DataType
                {
                    Name = "E2E text", UniqueID = Guid.NewGuid(), PropertyEditorAlias = "Umbraco.Textbox", DataBaseDataType = "Nvarchar", ParentContainerId = folder.UniqueId,
                    Prevalues = new List<DataTypePrevalue> { new DataTypePrevalue { Alias = "maxChars", SortOrder = 0, Value = "20" } }
                });
                // The alias "e2ePage" links the template to the document type's AllowedTemplates
                // and DefaultTemplate, to the document's Template and to the master page file name
                // written below.
                var template = p.PersistItem(new Template { Name = "E2E page", Alias = "e2ePage", Design = "" });
                var type = new DocumentType
                {
                    Name = "E2E page", Alias = "e2ePage", UniqueId = Guid.NewGuid(), AllowAtRoot = true,
                    AllowedTemplates = new List<string> { template.Alias }, DefaultTemplate = template.Alias
                };
                // The type allows itself as a child.
                type.AllowedChildContentTypes.Add("e2ePage");
                type.Tabs.Add(new Tab { Text = "Content", SortOrder = 1, UniqueId = Guid.NewGuid(), ContentTypeAlias = "e2ePage" });
                type.Properties.Add(new ContentTypeProperty { UniqueId = Guid.NewGuid(), Alias = "bodyText", Name = "Body", DataTypeDefinitionId = s.TextType.UniqueID, TabCaption = "Content", SortOrder = 1, Validation = "" });
                s.PageType = p.PersistItem(type);
                // Not selected and not kept in s; it can only reach the revision through the
                // logo's ContentTypeAlias "e2eImage".
                var image = new MediaType { Name = "E2E image", Alias = "e2eImage", UniqueId = Guid.NewGuid(), AllowAtRoot = true };
                image.Properties.Add(new ContentTypeProperty { UniqueId = Guid.NewGuid(), Alias = "umbracoFile", Name = "File", DataTypeDefinitionId = s.TextType.UniqueID, SortOrder = 1, Validation = "" });
                p.PersistItem(image);

                // Published, so deploying queues PublishDocument for it; test two reads the
                // content xml this produces on B.
                s.Home = p.PersistItem(new Document
                {
                    Name = "E2E home", UniqueId = Guid.NewGuid(), ContentTypeAlias = "e2ePage", Template = template.Alias, Published = true,
                    Domains = new List<DocumentDomain> { new DocumentDomain { Domain = "e2e.example.org", Culture = "en-US" } }
                });
                // Property values are an item of their own, keyed by the document's UniqueId under
                // the property data provider; test one looks for exactly this identifier.
                var values = new ContentPropertyData
                {
                    ItemId = Id(s.Home.UniqueId, ItemProviderIds.propertyDataItemProviderGuid), ContentUniqueId = s.Home.UniqueId, ContentTypeAlias = "e2ePage",
                    NodeObjectType = UmbracoNodeObjectTypeIds.Document, Published = true
                };
                // Single() takes the document type's only property, bodyText, so the value is
                // bound to that property's UniqueId; "Hello" is what test two expects as
                // <bodyText>Hello</bodyText> in B's xml.
                values.Data.Add(new ContentProperty { UniqueId = s.PageType.Properties.Single().UniqueId, Alias = "bodyText", DataType = s.TextType.UniqueID, DBType = "Nvarchar", Value = "Hello" });
                p.PersistItem(values);
                var logo = p.PersistItem(new Media { Name = "E2E logo", UniqueId = Guid.NewGuid(), ContentTypeAlias = "e2eImage", MediaPath = "/media/1001/logo.png" });

                // A language is identified by its culture alias, not by a Guid.
                var language = p.PersistItem(new Language { CultureAlias = "da-DK", ItemId = Id("da-DK", ItemProviderIds.languageItemProviderGuid) });
                // The en-US value "Title" is what test three overwrites on B and expects back
                // after redeploying.
                s.Title = p.PersistItem(new DictionaryItem { Name = "E2E.Title", Translations = new List<Translation> { new Translation { CultureAlias = "en-US", Value = "Title" } } });
                // DLRScript names the latest.cshtml file written under ~/MacroScripts below, which
                // test one finds among the revision's resources.
                var macro = p.PersistItem(new Macro
                {
                    Name = "E2E latest", Alias = "e2eLatest", UniqueId = Guid.NewGuid(), CacheByPage = true, RefreshRate = 60, DLRScript = "latest.cshtml",
                    Properties = new List<MacroProperty> { new MacroProperty { UniqueId = Guid.NewGuid(), Alias = "count", Name = "Count", EditorAlias = "Umbraco.Integer", SortOrder = 1 } }
                });
                var relationType = p.PersistItem(new RelationType
                {
                    Name = "E2E copy", Alias = "e2eCopy", RelationTypeName = "E2E copy", UniqueId = Guid.NewGuid(),
                    ParentObjectType = UmbracoNodeObjectTypeIds.Document, ChildObjectType = UmbracoNodeObjectTypeIds.Document
                });
                var members = p.PersistItem(new MemberGroup { Name = "E2E readers", UniqueId = Guid.NewGuid() });
                // no child page: with the shipped includeParents=false a child does not depend on its
                // parent, so a parent and child of one revision extract in no set order
                s.Selected.AddRange(new[] { s.Home.ItemId, logo.ItemId, language.ItemId, s.Title.ItemId, macro.ItemId, relationType.ItemId, members.ItemId,
                    Id("e2e", ItemProviderIds.stylesheetItemProviderGuid) });
                return 0;
            });
            // the site renders WebForms (no defaultRenderingEngine in its host settings): templates travel as master pages
            SiteFile("~/masterpages/e2ePage.master", Master);
            // Written without "~", unlike the other two paths.
            SiteFile("/css/e2e.css", "h1{color:red}");
            SiteFile("~/MacroScripts/latest.cshtml", Latest);
            return s;
        }

        /// <summary>
        /// Each call wraps a fresh GetDefault result in a Repository, so packaging, extraction and
        /// comparison each get two wrappers for source and destination.
        /// </summary>
        private static Repository Local(ExecutionContext ctx) { return new Repository(RepositoryProviderCollection.Instance.GetDefault(ctx)); }

        /// <summary>Packages the selected items (with their dependencies and files) on A into a local revision.</summary>
        private void Package(string alias, IEnumerable<ItemIdentifier> selected)
        {
            // Both the context and the packaging are disposed when the block ends, after Package
            // returns or throws.
            using (var ctx = A.Enter())
            using (var packaging = new RevisionPackaging(ctx, Local(ctx), Local(ctx), alias))
            {
                // Only the selected items are queued; the dependencies that test one checks are
                // added by the packaging.
                foreach (var id in selected)
                    packaging.AddToQueue(id);
                packaging.Package();
            }
        }

        /// <summary>Deploys the local revision into B; returns the items the engine extracted (not skipped).</summary>
        private List<ItemIdentifier> Extract(string alias, params ItemIdentifier[] ignored)
        {
            // Starts from a new list; the overload below is used directly when a caller needs the
            // partial list after a throw.
            return Extract(alias, new List<ItemIdentifier>(), ignored);
        }

        /// <summary>
        /// Ids are collected into the caller's list as the engine reports them, so a caller still
        /// sees what was extracted before an exception, as the rollback test does.
        /// </summary>
        private List<ItemIdentifier> Extract(string alias, List<ItemIdentifier> extracted, params ItemIdentifier[] ignored)
        {
            try
            {
                using (var ctx = B.Enter())
                using (var extraction = new RevisionExtraction(ctx, Local(ctx), Local(ctx), alias))
                {
                    // The engine skips ignored items; the rollback test uses this to keep a
                    // document type out of B.
                    extraction.IgnoredItems.AddRange(ignored);
                    // Attached before Extract so every item is recorded, in the order the engine
                    // extracts it.
                    extraction.ExtractingItem += (o, e) => extracted.Add(e.ItemId);
                    extraction.Extract();
                }
            }
            finally
            {
                // Runs whether or not extraction throws, so code that follows, which works on A,
                // runs with A's host as ApplicationContext.Current.
                global::Umbraco.Core.ApplicationContext.Current = A.Host;
            }
            return extracted;
        }

        private Site Deploy(Site s, string alias)
        {
            // Packaging reads the three site files into the revision, so they must still exist at
            // this point.
            Package(alias, s.Selected);
            // B's files come from the revision only
            File.Delete(Context.Current.MapPath("~/masterpages/e2ePage.master"));
            File.Delete(Context.Current.MapPath("/css/e2e.css"));
            File.Delete(Context.Current.MapPath("~/MacroScripts/latest.cshtml"));
            // After the deletions above, the files that test two finds on the site can only have
            // come from the revision's resources.
            Extract(alias);
            return s;
        }

        /// <summary>
        /// Reads the revision back through the default provider and deserializes every stored item
        /// in a context on A; the order is that of RevisionCollection.Values.
        /// </summary>
        private List<Item> RevisionItems(string alias)
        {
            using (var ctx = A.Enter())
            {
                var revision = RepositoryProviderCollection.Instance.GetDefault(ctx).GetRevision(alias);
                return revision.RevisionCollection.Values.Select(x => x.Deserialize(ctx)).ToList();
            }
        }

        [Fact]
        public void Packaging_writes_the_selected_items_their_dependencies_and_files_into_the_revision_folder()
        {
            var folder = Path.Combine(TestSite.Revisions, "e2e");
            var items = RevisionItems("e2e");
            var ids = items.Select(x => x.ItemId).ToList();
            foreach (var selected in _site.Selected)
                Assert.Contains(selected, ids);
            // Distinct, then an ordinal sort, makes the string independent of item order and of
            // repeated types; a missing dependency type or an extra one changes it. There are 14
            // names.
            Assert.Equal("ContentPropertyData DataType DataTypeContainer DictionaryItem Document DocumentType Language Macro Media MediaType MemberGroup RelationType Stylesheet Template",
                string.Join(" ", items.Select(x => x.GetType().Name).Distinct().OrderBy(x => x, StringComparer.Ordinal)));
            // dependencies
            Assert.Contains(Id(_site.PageType.UniqueId, ItemProviderIds.documentTypeItemProviderGuid), ids);
            Assert.Contains(Id(_site.TextType.UniqueID, ItemProviderIds.dataTypeItemProviderGuid), ids);
            Assert.Contains(Id(_site.Home.UniqueId, ItemProviderIds.propertyDataItemProviderGuid), ids);
            Assert.Contains(items, x => x is Template && ((Template)x).Alias == "e2ePage");
            Assert.Contains(items, x => x is DataTypeContainer);
            Assert.Contains(items, x => x is MediaType);
            // one file per item, and the files
            Assert.Equal(items.Count, Directory.GetFiles(Path.Combine(folder, "revision"), "*.courier", SearchOption.AllDirectories).Length);
            // Resources keep their site path under resources, for example
            // ~/masterpages/e2ePage.master becomes resources/masterpages/e2ePage.master.
            Assert.Equal(Master, File.ReadAllText(Path.Combine(folder, "resources", "masterpages", "e2ePage.master")));
            Assert.Equal("h1{color:red}", File.ReadAllText(Path.Combine(folder, "resources", "css", "e2e.css")));
            Assert.Equal(Latest, File.ReadAllText(Path.Combine(folder, "resources", "MacroScripts", "latest.cshtml")));
        }

        [Fact]
        public void Deploying_gives_B_every_item_with_the_hash_it_has_on_A_its_files_and_runs_the_queued_events()
        {
            // Gathers every differing item instead of failing on the first, so one run lists them
            // all with their type and id.
            var differ = new List<string>();
            foreach (var item in RevisionItems("e2e"))
            {
                var onA = A.Retrieve(item);
                var onB = B.Retrieve(item);
                // A missing copy on either side counts as a difference; only a missing copy on B
                // is labelled.
                if (onA == null || onB == null || onA.GetHash() != onB.GetHash())
                    differ.Add(item.GetType().Name + " " + item.ItemId.Id + (onB == null ? " (missing on B)" : ""));
            }
            Assert.Empty(differ);
            Assert.Equal(Master, File.ReadAllText(Context.Current.MapPath("~/masterpages/e2ePage.master")));
            Assert.Equal("h1{color:red}", File.ReadAllText(Context.Current.MapPath("/css/e2e.css")));
            Assert.Equal(Latest, File.ReadAllText(Context.Current.MapPath("~/MacroScripts/latest.cshtml")));

            // PublishDocument (queued for the transaction's end) wrote the page's content xml on B
            var homeOnB = B.Db.Fetch<int>("SELECT id FROM umbracoNode WHERE uniqueID = @0", _site.Home.UniqueId).Single();
            var xml = B.Db.Fetch<string>("SELECT xml FROM cmsContentXml WHERE nodeId = @0", homeOnB).Single();
            Assert.Contains("E2E home", xml);
            Assert.Contains("<bodyText>Hello</bodyText>", xml);
        }

        [Fact]
        public void Comparing_the_revision_with_B_finds_it_identical_but_a_changed_item_and_redeploying_takes_only_that()
        {
            var title = _site.Title.ItemId;
            // Same save-and-restore of ApplicationContext.Current as in Extract, with a
            // RevisionComparison in place of the extraction.
            Func<CompareList> compare = () =>
            {
                try
                {
                    using (var ctx = B.Enter())
                    using (var comparison = new RevisionComparison(ctx, Local(ctx), Local(ctx), "e2e"))
                        return comparison.Compare();
                }
                finally { global::Umbraco.Core.ApplicationContext.Current = A.Host; }
            };
            var result = compare();
            // Every revision item appears in the comparison, and all hashes match right after
            // deployment.
            Assert.Equal(RevisionItems("e2e").Count, result.Count);
            Assert.All(result.Values, c => Assert.Equal(c.SourceHash, c.DestinationHash));

            // an editor changes the title on B
            B.Run(p =>
            {
                var item = p.RetrieveItem<DictionaryItem>(title);
                item.Translations.Single().Value = "Changed on B";
                return p.PersistItem(item);
            });
            result = compare();
            // Compared as strings; exactly one item, the title, now has a hash on B that differs
            // from the revision.
            Assert.Equal(new[] { title.ToString() }, result.Values.Where(c => c.SourceHash != c.DestinationHash).Select(c => c.ItemId.ToString()));

            // deploying again (overwrite mode Compare) skips the identical items and restores the changed one
            Assert.Equal(new[] { title }, Extract("e2e"));
            // The translation is back to A's value "Title".
            Assert.Equal("Title", B.Retrieve(_site.Title).Cast<DictionaryItem>().Translations.Single().Value);
        }

        [Fact]
        public void A_deployment_failing_midway_leaves_nothing_of_it_in_B()
        {
            DataType text = null;
            DocumentType type = null;
            Document page = null;
            A.Run(p =>
            {
                text = p.PersistItem(new DataType { Name = "E2E rollback text", UniqueID = Guid.NewGuid(), PropertyEditorAlias = "Umbraco.TextboxMultiple", DataBaseDataType = "Ntext" });
                var t = new DocumentType { Name = "E2E rollback", Alias = "e2eRollback", UniqueId = Guid.NewGuid(), AllowAtRoot = true };
                t.Properties.Add(new ContentTypeProperty { UniqueId = Guid.NewGuid(), Alias = "notes", Name = "Notes", DataTypeDefinitionId = text.UniqueID, SortOrder = 1, Validation = "" });
                type = p.PersistItem(t);
                page = p.PersistItem(new Document { Name = "E2E rolled back", UniqueId = Guid.NewGuid(), ContentTypeAlias = "e2eRollback", Published = true });
                return 0;
            });
            Package("e2e-rollback", new[] { page.ItemId });
            var items = RevisionItems("e2e-rollback");
            Assert.Contains(items, x => x.ItemId.Equals(text.ItemId));

            // without its document type on B the page cannot be stored; the data type before it was
            var extracted = new List<ItemIdentifier>();
            // The document type is passed as ignored, so it never reaches B.
            var error = Assert.ThrowsAny<Exception>(() => Extract("e2e-rollback", extracted, type.ItemId));
            Assert.Contains("E2E rolled back", error.Message);
            // The data type is the first item extracted; extraction then fails on the page.
            Assert.Equal(text.ItemId, extracted.First());

            // Both checks run against B: no item of the revision can be retrieved there, and no
            // umbracoNode row carries any of the three keys.
            foreach (var item in items)
                Assert.Null(B.Retrieve(item));
            Assert.Empty(B.Db.Fetch<int>("SELECT id FROM umbracoNode WHERE uniqueID IN (@0, @1, @2)", text.UniqueID, type.UniqueId, page.UniqueId));
        }
    }

    /// <summary>
    /// A cast as an extension method, so a Retrieve result can be cast inside a chain; a wrong type
    /// throws InvalidCastException, and null stays null.
    /// </summary>
    internal static class ItemCast
    {
        public static T Cast<T>(this Item item) where T : Item { return (T)item; }
    }
}
