/*
 * Round-trips Courier items through the NHibernate persistence between the two databases of the
 * Environments fixture. RoundTrip persists an item on A, retrieves it, persists that retrieved
 * copy on B and retrieves again. It fails with both copies serialized as JSON when the hashes
 * differ. Settings and ContentTypes build the shared prerequisites once and keep them in static
 * fields, so each test can call them whatever order tests run in. Each _env.Run call is its own
 * session and committed transaction; a test that needs one session persists several items inside a
 * single lambda.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.ItemProviders.Entities;
using Umbraco.Courier.ItemProviders.ItemProviders.Entities;
using Xunit;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Tests
{
    public class PersistenceTests : IClassFixture<Environments>
    {
        private readonly Environments _env;
        public PersistenceTests(Environments env) { _env = env; }

        [Fact]
        public void Session_factory_builds_with_every_mapping()
        {
            // Counts the non-abstract types whose direct base is ClassMap<>. Types that derive
            // from ClassMap<> indirectly are not counted.
            var maps = typeof(NHibernateProvider).Assembly.GetTypes()
                .Count(t => !t.IsAbstract && t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(FluentNHibernate.Mapping.ClassMap<>));
            // Equality with the session factory's class-metadata count means every counted map is
            // registered.
            var mapped = _env.Run(_env.A, p => p.GetCurrentSession().SessionFactory.GetAllClassMetadata().Count);
            Assert.Equal(maps, mapped);
        }

        /// <summary>Persists on A, packs (retrieves) on A, extracts into B, retrieves on B: same hash.</summary>
        private T RoundTrip<T>(T item) where T : Item
        {
            // The item is saved on A first so that it exists before it is retrieved there.
            var saved = _env.Run(_env.A, p => p.PersistItem(item));
            var onA = _env.Run(_env.A, p => p.RetrieveItem<T>(saved.ItemId));
            Assert.NotNull(onA);
            // The hash is taken from A's retrieved copy rather than the input, so values filled in
            // on save are part of what B must reproduce.
            var hashA = onA.GetHash();
            // B receives what A returned, as a deployment would send it.
            _env.Run(_env.B, p => p.PersistItem(onA));
            var onB = _env.Run(_env.B, p => p.RetrieveItem<T>(onA.ItemId));
            Assert.NotNull(onB);
            // Both copies are serialized only on a mismatch, to show which fields differ.
            if (hashA != onB.GetHash())
                Assert.Fail(typeof(T).Name + "\nA: " + Newtonsoft.Json.JsonConvert.SerializeObject(onA) + "\nB: " + Newtonsoft.Json.JsonConvert.SerializeObject(onB));
            return onB;
        }

        private static ItemIdentifier Id(object id, Guid provider) { return new ItemIdentifier(id.ToString(), provider); }

        // shared by the tests of this class (one fixture, two databases)
        private static DataType _textType;
        private static Template _template;

        private void Settings()
        {
            // Once built, the settings are reused instead of being saved again.
            if (_textType != null) return;
            // The container is saved first so that the data type's ParentContainerId refers to a
            // folder that already exists on both databases.
            var folder = RoundTrip(new DataTypeContainer { Name = "Editors", UniqueId = Guid.NewGuid() });
            _textType = RoundTrip(new DataType
            {
                Name = "Text line", UniqueID = Guid.NewGuid(), PropertyEditorAlias = "Umbraco.Textbox", DataBaseDataType = "Nvarchar",
                ParentContainerId = folder.UniqueId,
                Prevalues = new List<DataTypePrevalue> { new DataTypePrevalue { Alias = "maxChars", SortOrder = 0, Value = "20" } }
            });
            // The template alias "page" is what the page type and the documents refer to.
            _template = RoundTrip(new Template { Name = "Page", Alias = "page", Design = "" });
        }

        [Fact]
        public void Settings_items_round_trip()
        {
            Settings();
            // The Language ItemId is set to its culture alias.
            RoundTrip(new Language { CultureAlias = "da-DK", ItemId = Id("da-DK", ItemProviderIds.languageItemProviderGuid) });
            // The parent is saved first; the child dictionary item refers to it only by Name.
            var parent = RoundTrip(new DictionaryItem { Name = "Site", Translations = new List<Translation> { new Translation { CultureAlias = "en-US", Value = "Site" } } });
            RoundTrip(new DictionaryItem { Name = "Site.Title", Parent = parent.Name, Translations = new List<Translation> { new Translation { CultureAlias = "en-US", Value = "Title" } } });
            RoundTrip(new Macro
            {
                Name = "Latest", Alias = "latest", UniqueId = Guid.NewGuid(), CacheByPage = true, RefreshRate = 60,
                Properties = new List<MacroProperty> { new MacroProperty { UniqueId = Guid.NewGuid(), Alias = "count", Name = "Count", EditorAlias = "Umbraco.Integer", SortOrder = 1 } }
            });
            RoundTrip(new RelationType
            {
                Name = "Copy", Alias = "relateOnCopy", RelationTypeName = "Relate on copy", UniqueId = Guid.NewGuid(),
                ParentObjectType = UmbracoNodeObjectTypeIds.Document, ChildObjectType = UmbracoNodeObjectTypeIds.Document
            });
            RoundTrip(new MemberGroup { Name = "Members", UniqueId = Guid.NewGuid() });
        }

        private static DocumentType _pageType;
        private static MediaType _imageType;

        private void ContentTypes()
        {
            // Properties need _textType and the page type needs _template, so Settings runs first.
            if (_pageType != null) return;
            Settings();
            var tab = new Tab { Text = "Content", SortOrder = 1, UniqueId = Guid.NewGuid() };
            // Each property gets a fresh UniqueId, uses the text data type, and sits on the
            // "Content" tab.
            Func<string, ContentTypeProperty> prop = alias => new ContentTypeProperty
            { UniqueId = Guid.NewGuid(), Alias = alias, Name = alias, DataTypeDefinitionId = _textType.UniqueID, TabCaption = "Content", SortOrder = 1, Validation = "" };
            var master = new DocumentType { Name = "Base", Alias = "base", UniqueId = Guid.NewGuid(), AllowAtRoot = true, Icon = "icon-folder" };
            master.Tabs.Add(new Tab { Text = "Content", SortOrder = 1, UniqueId = Guid.NewGuid(), ContentTypeAlias = "base" });
            master.Properties.Add(prop("title"));
            // The master is round-tripped first so that "base" resolves when the page type names
            // it.
            master = RoundTrip(master);

            var page = new DocumentType
            {
                Name = "Page", Alias = "page", UniqueId = Guid.NewGuid(), Description = "A page", MasterContentType = "base",
                AllowedTemplates = new List<string> { _template.Alias }, DefaultTemplate = _template.Alias
            };
            page.MasterContentTypes.Add("base");
            page.AllowedChildContentTypes.Add("base");
            tab.ContentTypeAlias = "page";
            page.Tabs.Add(tab);
            page.Properties.Add(prop("bodyText"));
            _pageType = RoundTrip(page);
            // The retrieved page lists only its own bodyText property, not the master's title, and
            // keeps "base" as its one composition.
            Assert.Equal(new[] { "base" }, _pageType.MasterContentTypes);
            Assert.Equal("bodyText", _pageType.Properties.Single().Alias);

            // The alias "Image" is what the media item below names as its ContentTypeAlias.
            var image = new MediaType { Name = "Image", Alias = "Image", UniqueId = Guid.NewGuid(), AllowAtRoot = true };
            image.Properties.Add(prop("umbracoFile"));
            _imageType = RoundTrip(image);
        }

        [Fact]
        public void Content_types_round_trip()
        {
            ContentTypes();
            var member = new MemberType { Name = "Member", Alias = "member", UniqueId = Guid.NewGuid() };
            member.Properties.Add(new ContentTypeProperty { UniqueId = Guid.NewGuid(), Alias = "bio", Name = "Bio", DataTypeDefinitionId = _textType.UniqueID, SortOrder = 1 });
            // MemberProperties reuses the "bio" alias of the property above. The IsEditable check
            // after the round trip reads this setting back from B.
            member.MemberProperties.Add(new MemberTypeProperty { Alias = "bio", IsEditable = true, IsVisible = true });
            var onB = RoundTrip(member);
            Assert.True(onB.MemberProperties.Single().IsEditable);
        }

        [Fact]
        public void Content_round_trips_with_its_property_values()
        {
            ContentTypes();
            // A published root document with a domain. Its values come back through RoundTrip.
            var home = RoundTrip(new Document
            {
                Name = "Home", UniqueId = Guid.NewGuid(), ContentTypeAlias = "page", Template = _template.Alias, Published = true,
                Domains = new List<Umbraco.Courier.ItemProviders.Entities.DocumentDomain> { new Umbraco.Courier.ItemProviders.Entities.DocumentDomain { Domain = "example.org", Culture = "en-US" } }
            });
            Assert.True(home.Published);
            var about = RoundTrip(new Document { Name = "About", UniqueId = Guid.NewGuid(), ParentUniqueId = home.UniqueId, ContentTypeAlias = "page", Published = true });
            // About sits under Home, a root document, so its Level is expected to be 2.
            Assert.Equal(2, about.Level);

            // Property data is keyed by the content's UniqueId, and the same key serves as its
            // ItemId.
            var values = new ContentPropertyData
            {
                ItemId = Id(home.UniqueId, ItemProviderIds.propertyDataItemProviderGuid), ContentUniqueId = home.UniqueId, ContentTypeAlias = "page",
                NodeObjectType = UmbracoNodeObjectTypeIds.Document, Published = true
            };
            // The value's UniqueId is the page type's bodyText property id, which links the value
            // to that property.
            values.Data.Add(new ContentProperty { UniqueId = _pageType.Properties.Single().UniqueId, Alias = "bodyText", DataType = _textType.UniqueID, DBType = "Nvarchar", Value = "Hello" });
            var onB = RoundTrip(values);
            Assert.Equal("Hello", onB.Data.Single(x => x.Alias == "bodyText").Value);

            RoundTrip(new Media { Name = "Logo", UniqueId = Guid.NewGuid(), ContentTypeAlias = "Image", MediaPath = "/media/1001/logo.png" });
            // Media named by its file, as the retrieve path reads it.
            Assert.NotNull(_env.Run(_env.A, p => p.PersistItem(new Media { Name = "Banner", ContentTypeAlias = "Image", MediaPath = "/media/1002/banner.png", ItemId = Id("/media/1002/banner.png", ItemProviderIds.mediaItemProviderGuid) })));

            // The access rule below names this group by Name in RuleValue.
            var members = RoundTrip(new MemberGroup { Name = "Readers", UniqueId = Guid.NewGuid() });
            var access = new PublicAccessEntry
            {
                ItemId = Id(Guid.NewGuid(), ItemProviderIds.accessItemProviderGuid), Name = "About", ProtectedNodeId = about.UniqueId, LoginNodeId = home.UniqueId, NoAccessNodeId = home.UniqueId,
                Rules = new List<PublicAccessRule> { new PublicAccessRule { Id = Guid.NewGuid(), RuleType = "MemberRole", RuleValue = members.Name } }
            };
            RoundTrip(access);
            // The RedirectUrl points at About through ContentKey.
            RoundTrip(new RedirectUrl { ItemId = Id(Guid.NewGuid(), ItemProviderIds.redirectUrlItemProviderGuid), Name = "/old", Url = "/old", ContentKey = about.UniqueId, CreateDateUtc = new DateTime(2020, 1, 2, 3, 4, 5), UrlHash = "0ld" });
        }

        [Fact]
        public void A_page_and_its_values_persisted_in_one_session_keep_the_values()
        {
            // as a deployment does: the document, then its property data, in one session and transaction
            ContentTypes();
            var page = new Document { Name = "One session", UniqueId = Guid.NewGuid(), ContentTypeAlias = "page", Published = true };
            var values = new ContentPropertyData
            {
                ItemId = Id(page.UniqueId, ItemProviderIds.propertyDataItemProviderGuid), ContentUniqueId = page.UniqueId, ContentTypeAlias = "page",
                NodeObjectType = UmbracoNodeObjectTypeIds.Document, Published = true
            };
            values.Data.Add(new ContentProperty { UniqueId = _pageType.Properties.Single().UniqueId, Alias = "bodyText", DataType = _textType.UniqueID, DBType = "Nvarchar", Value = "Same session" });
            // The page and its values are persisted in one session and transaction; the lambda
            // returns the result of the second call.
            _env.Run(_env.A, p => { p.PersistItem(page); return p.PersistItem(values); });
            var onA = _env.Run(_env.A, p => p.RetrieveItem<ContentPropertyData>(values.ItemId));
            Assert.Equal("Same session", onA.Data.Single(x => x.Alias == "bodyText").Value);
        }

        [Fact]
        public void A_draft_on_top_of_the_live_version_keeps_the_page_published()
        {
            ContentTypes();
            var page = new Document { Name = "News", UniqueId = Guid.NewGuid(), ContentTypeAlias = "page", Published = true };
            // The first persist stores the live published page.
            _env.Run(_env.A, p => p.PersistItem(page));
            page.Name = "News (draft)";
            // The same instance is then persisted again as a renamed draft. Retrieval must show it
            // still published, flagged Draft, with the draft name.
            page.Draft = true;
            _env.Run(_env.A, p => p.PersistItem(page));
            var onA = _env.Run(_env.A, p => p.RetrieveItem<Document>(page.ItemId));
            Assert.True(onA.Published);
            Assert.True(onA.Draft);
            Assert.Equal("News (draft)", onA.Name);
        }

        [Fact]
        public void DeleteItem_removes_a_redirect_url()
        {
            ContentTypes();
            // The page gives the redirect URL a ContentKey that exists.
            var page = _env.Run(_env.A, p => p.PersistItem(new Document { Name = "Moved", UniqueId = Guid.NewGuid(), ContentTypeAlias = "page" }));
            var id = Id(Guid.NewGuid(), ItemProviderIds.redirectUrlItemProviderGuid);
            _env.Run(_env.A, p => p.PersistItem(new RedirectUrl { ItemId = id, Name = "/moved", Url = "/moved", ContentKey = page.UniqueId, CreateDateUtc = DateTime.UtcNow, UrlHash = "m" }));
            // The first delete reports true and the item can no longer be retrieved. A second
            // delete of the same id reports false.
            Assert.True(_env.Run(_env.A, p => p.DeleteItem<RedirectUrl>(id)));
            Assert.Null(_env.Run(_env.A, p => p.RetrieveItem<RedirectUrl>(id)));
            Assert.False(_env.Run(_env.A, p => p.DeleteItem<RedirectUrl>(id)));
        }
    }
}
