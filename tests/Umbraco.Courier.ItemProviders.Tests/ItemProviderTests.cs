/*
 * Checks what the item providers produce when they package or extract items, against the in-memory
 * site built by TestSite. Each test starts a fresh execution context that holds only the items it
 * passes in. It then creates a provider bound to that context and calls Package or Extract on it.
 * Packaged items are checked through Deps, which turns the dependency list into one sorted string,
 * so expected sets compare without caring about order. Extract results are read back from the test
 * persistence's record of persisted items and from the events queued in the context. Folder and
 * file tests write real files into the site folder that ~/ paths map to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders.ItemProviders;
using Xunit;

namespace Umbraco.Courier.ItemProviders.Tests
{
    public class ItemProviderTests
    {
        /// <summary>
        /// Each dependency becomes the first eight characters of its provider Guid, a colon, the
        /// item id, and "(child)" when IsChild is set. The entries are then sorted and joined with
        /// spaces. For example, a child item "home" of a provider whose Guid starts "1a2b3c4d-"
        /// reads "1a2b3c4d:home(child)".
        /// </summary>
        private static string Deps(Item item)
        {
            return string.Join(" ", item.Dependencies.Select(d => d.ItemId.ProviderId.ToString().Substring(0, 8) + ":" + d.ItemId.Id + (d.IsChild ? "(child)" : "")).OrderBy(x => x));
        }

        /// <summary>
        /// Gives the same eight-character provider prefix that Deps uses, so expected strings are
        /// built in exactly the form Deps produces.
        /// </summary>
        private static string P(Guid providerId) { return providerId.ToString().Substring(0, 8); }

        [Fact]
        public void A_document_packs_with_its_property_data_type_parent_and_tags()
        {
            // The document type is stored so that the document's ContentTypeAlias "page" can be
            // resolved. Store lookups also match content types by alias.
            var type = new DocumentType { Alias = "page", UniqueId = Guid.NewGuid() };
            type.ItemId = new ItemIdentifier(type.UniqueId.ToString(), ItemProviderIds.documentTypeItemProviderGuid);
            // ParentUniqueId points at a document that is never stored, yet it is still expected
            // as a dependency because TestSite switches includeParents on. HasTags adds the
            // tag-relations dependency.
            var doc = new Document { Name = "Home", UniqueId = Guid.NewGuid(), ParentUniqueId = Guid.NewGuid(), ContentTypeAlias = "page", HasTags = true };
            doc.ItemId = new ItemIdentifier(doc.UniqueId.ToString(), ItemProviderIds.documentItemProviderGuid);
            using (var ctx = TestSite.NewContext(type, doc))
            {
                // Packages by the document's own ItemId. The store finds it by comparing
                // ItemId.Id.
                var packed = ctx.Provider<DocumentItemProvider>().Package(doc.ItemId);

                // Four dependencies are expected: the parent document, the document type, and two
                // children keyed by the document's own UniqueId (property data and tag relations).
                Assert.Equal(string.Join(" ", new[] {
                    P(ItemProviderIds.documentItemProviderGuid) + ":" + doc.ParentUniqueId,
                    P(ItemProviderIds.documentTypeItemProviderGuid) + ":" + type.UniqueId,
                    P(ItemProviderIds.propertyDataItemProviderGuid) + ":" + doc.UniqueId + "(child)",
                    P(ItemProviderIds.tagRelationsProviderGuid) + ":" + doc.UniqueId + "(child)" }.OrderBy(x => x)), Deps(packed));
                // No relations are stored on this document. Compare the media test below, where
                // one relation makes PostProcess true.
                Assert.False(packed.PostProcess);
                // An id that matches nothing in the store packs to null instead of throwing.
                Assert.Null(ctx.Provider<DocumentItemProvider>().Package(new ItemIdentifier(Guid.NewGuid().ToString(), ItemProviderIds.documentItemProviderGuid)));
            }
        }

        [Fact]
        public void Content_packs_only_when_its_type_is_known_and_media_depends_on_its_media_type()
        {
            // Only the media type is stored. The media item has no ParentUniqueId, so no parent
            // dependency can arise.
            var type = new MediaType { Alias = "image", UniqueId = Guid.NewGuid() };
            type.ItemId = new ItemIdentifier(type.UniqueId.ToString(), ItemProviderIds.mediaTypeItemProviderGuid);
            var media = new Media { Name = "a.jpg", UniqueId = Guid.NewGuid(), ContentTypeAlias = "image" };
            media.ItemId = new ItemIdentifier(media.UniqueId.ToString(), ItemProviderIds.mediaItemProviderGuid);
            // This relation is what the PostProcess assertion below depends on.
            media.Relations.Add(new Relation { RelationTypeAlias = "relateDocumentOnCopy" });
            using (var ctx = TestSite.NewContext(type, media))
            {
                var packed = ctx.Provider<MediaItemProvider>().Package(media.ItemId);
                // no parent (root) and no includeParents for media: type and property data only
                Assert.Equal(P(ItemProviderIds.mediaTypeItemProviderGuid) + ":" + type.UniqueId + " " + P(ItemProviderIds.mediapropertyDataItemProviderGuid) + ":" + media.UniqueId + "(child)", Deps(packed));
                Assert.True(packed.PostProcess); // relations are persisted in the post-process pass
            }
            // The orphan's type alias "gone" matches no stored content type, so packaging it must
            // fail. ThrowsAny accepts any exception type.
            var orphan = new Document { UniqueId = Guid.NewGuid(), ContentTypeAlias = "gone" };
            orphan.ItemId = new ItemIdentifier(orphan.UniqueId.ToString(), ItemProviderIds.documentItemProviderGuid);
            using (var ctx = TestSite.NewContext(orphan))
                Assert.ThrowsAny<Exception>(() => ctx.Provider<DocumentItemProvider>().Package(orphan.ItemId));
        }

        [Fact]
        public void Extracting_a_document_queues_publishing_but_a_blueprint_or_draft_does_not()
        {
            // The store starts empty, because extracting only persists the given item.
            using (var ctx = TestSite.NewContext())
            {
                // Published without Draft is the case that should queue publishing.
                var doc = new Document { Name = "Home", Published = true, ItemId = new ItemIdentifier(Guid.NewGuid().ToString(), ItemProviderIds.documentItemProviderGuid) };
                ctx.Provider<DocumentItemProvider>().Extract(doc);
                // Same, not Equal: the store records the very instance it was handed.
                Assert.Same(doc, ctx.Store().Persisted.Single());
                // QueuedEvents renders each event as alias@queue, so this checks both the event
                // and the stage it waits for.
                Assert.Contains("PublishDocument@DBTransactionComplete", ctx.QueuedEvents());
                Assert.Contains("UpdateLuceneIndexes@DeploymentComplete", ctx.QueuedEvents());
            }
            using (var ctx = TestSite.NewContext())
            {
                // A published blueprint and a published draft are both extracted into the same
                // context, so the assertion below covers both.
                ctx.Provider<BlueprintItemProvider>().Extract(new Blueprint { Name = "Blue", Published = true, ItemId = new ItemIdentifier(Guid.NewGuid().ToString(), ItemProviderIds.BlueprintItemProviderGuid) });
                ctx.Provider<DocumentItemProvider>().Extract(new Document { Name = "Draft", Published = true, Draft = true, ItemId = new ItemIdentifier(Guid.NewGuid().ToString(), ItemProviderIds.documentItemProviderGuid) });
                // Checks that neither extract queued a publish or unpublish event.
                Assert.DoesNotContain(ctx.QueuedEvents(), e => e.StartsWith("PublishDocument") || e.StartsWith("UnPublishDocument"));
                // The count of 2 shows both items were still persisted, even though no publish
                // event was queued.
                Assert.Equal(2, ctx.Store().Persisted.Count);
            }
        }

        [Fact]
        public void A_media_type_packs_with_data_types_dictionary_folder_compositions_and_children_by_guid()
        {
            // The master, composition and allowed-child types are stored so that their aliases can
            // be resolved to Guids.
            var master = new MediaType { Alias = "base", UniqueId = Guid.NewGuid() };
            var comp = new MediaType { Alias = "seo", UniqueId = Guid.NewGuid() };
            var child = new MediaType { Alias = "thumb", UniqueId = Guid.NewGuid() };
            foreach (var t in new[] { master, comp, child })
                t.ItemId = new ItemIdentifier(t.UniqueId.ToString(), ItemProviderIds.mediaTypeItemProviderGuid);
            // This data type Guid is never stored, yet it is expected among the dependencies.
            var dataType = Guid.NewGuid();
            // The "missing" composition is not stored and gets no dependency. The "skip" property
            // uses the ignored data type and adds nothing. "#fileLabel" names a stored dictionary
            // key, while "#noSuchKey" names none.
            var type = new MediaType
            {
                Alias = "image", UniqueId = Guid.NewGuid(), ParentContainerId = Guid.NewGuid(), MasterContentType = "base",
                MasterContentTypes = new List<string> { "seo", "missing" }, AllowedChildContentTypes = new List<string> { "thumb" },
                Properties = new List<ContentTypeProperty>
                {
                    new ContentTypeProperty { Alias = "file", Name = "#fileLabel", Description = "#noSuchKey", DataTypeDefinitionId = dataType },
                    new ContentTypeProperty { Alias = "skip", Name = "Skip", DataTypeDefinitionId = TestSite.IgnoredDataType }
                },
                Tabs = new List<Tab> { new Tab { Text = "Image" } }
            };
            type.ItemId = new ItemIdentifier(type.UniqueId.ToString(), ItemProviderIds.mediaTypeItemProviderGuid);
            // The dictionary item's id is the key after the '#' in the property name.
            var label = new DictionaryItem { Name = "fileLabel", ItemId = new ItemIdentifier("fileLabel", ItemProviderIds.dictionaryItemProviderGuid) };
            using (var ctx = TestSite.NewContext(master, comp, child, type, label))
            {
                // Packages by the alias "image" rather than the Guid, which works because the
                // store also matches ContentTypeBase.Alias.
                var packed = ctx.Provider<MediaTypeItemProvider>().Package(new ItemIdentifier("image", ItemProviderIds.mediaTypeItemProviderGuid));

                var mt = P(ItemProviderIds.mediaTypeItemProviderGuid);
                // Types referenced by alias appear here by Guid. The allowed child "thumb" is
                // included because TestSite enables includeChildMediaTypes.
                Assert.Equal(string.Join(" ", new[] {
                    P(ItemProviderIds.dataTypeItemProviderGuid) + ":" + dataType,
                    P(ItemProviderIds.dictionaryItemProviderGuid) + ":fileLabel",
                    P(ItemProviderIds.mediaTypeContainerItemProviderGuid) + ":" + type.ParentContainerId,
                    mt + ":" + master.UniqueId, mt + ":" + comp.UniqueId, mt + ":" + child.UniqueId }.OrderBy(x => x)), Deps(packed));
            }
        }

        [Fact]
        public void Property_data_relations_and_member_types_depend_on_what_they_point_at()
        {
            var owner = Guid.NewGuid();
            // Because NodeObjectType is Media, this property data is expected to depend on a media
            // item with the owner's id.
            var data = new ContentPropertyData { ContentUniqueId = owner, NodeObjectType = UmbracoNodeObjectTypeIds.Media, ItemId = new ItemIdentifier(owner.ToString(), ItemProviderIds.propertyDataItemProviderGuid) };
            // Packaging this relation is expected to yield document dependencies for both ParentId
            // and ChildId, plus the relation type keyed by its alias.
            var relation = new Relation { RelationTypeAlias = "relateDocumentOnCopy", ParentId = Guid.NewGuid(), ChildId = Guid.NewGuid(), ItemId = new ItemIdentifier("7", ItemProviderIds.RelationItemProviderGuid) };
            // A null Thumbnail must not stop the member type from packing.
            var member = new MemberType { Alias = "member", UniqueId = Guid.NewGuid(), Icon = "member.png", Thumbnail = null };
            member.ItemId = new ItemIdentifier(member.UniqueId.ToString(), ItemProviderIds.memberTypeItemProviderGuid);
            using (var ctx = TestSite.NewContext(data, relation, member))
            {
                Assert.Equal(P(ItemProviderIds.mediaItemProviderGuid) + ":" + owner, Deps(ctx.Provider<PropertyItemProvider>().Package(data.ItemId)));
                Assert.Equal(string.Join(" ", new[] {
                    P(ItemProviderIds.documentItemProviderGuid) + ":" + relation.ChildId, P(ItemProviderIds.documentItemProviderGuid) + ":" + relation.ParentId,
                    P(ItemProviderIds.relationTypeItemProviderGuid) + ":relateDocumentOnCopy" }.OrderBy(x => x)), Deps(ctx.Provider<RelationProvider>().Package(relation.ItemId)));
                // a member type without a thumbnail packs; its icon file travels as a resource
                var icon = Context.Current.MapPath(Core.Settings.umbracoPath + "/images/umbraco/member.png");
                // The icon is created under the folder that MapPath resolves to, so there is a
                // file on disk for the package to carry. Its contents do not matter.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(icon));
                System.IO.File.WriteAllText(icon, "png");
                var packedMember = ctx.Provider<MemberTypeItemProvider>().Package(member.ItemId);
                // ExtractToPath is the site-relative path under umbracoPath, not the mapped disk
                // path.
                Assert.Equal(new[] { Core.Settings.umbracoPath + "/images/umbraco/member.png" }, packedMember.Resources.Select(r => r.ExtractToPath).ToArray());
            }
        }

        [Fact]
        public void Folders_pack_their_files_as_resources_and_subfolders_as_dependencies()
        {
            // This resolves inside the temporary site root that TestSite set as BaseDirectory.
            var css = Context.Current.MapPath("~/css");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(css, "themes"));
            // The .git folder and the .hidden file are the dot-named entries. The assertions below
            // expect only themes and site.css.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(css, ".git"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(css, "site.css"), "body{}");
            System.IO.File.WriteAllText(System.IO.Path.Combine(css, ".hidden"), "x");
            using (var ctx = TestSite.NewContext())
            {
                var folder = ctx.Provider<FolderItemProvider>().Package(new ItemIdentifier("~/css", ItemProviderIds.folderItemProviderGuid));
                // The folder's Name is its last path segment.
                Assert.Equal("css", folder.Name);
                // the configured root folders open to their contents
                Assert.All(ctx.Provider<FolderItemProvider>().AvailableSystemItems(), root => Assert.True(root.HasChildren));
                // Exactly one resource is expected, so .hidden is not packed.
                Assert.Single(folder.Resources);
                Assert.EndsWith("site.css", folder.Resources[0].ExtractToPath);
                // Exactly one dependency is expected: a folder item, not marked as a child.
                Assert.Equal(P(ItemProviderIds.folderItemProviderGuid) + ":" + folder.Dependencies.Single().ItemId.Id, Deps(folder));
                // That single dependency is themes, so the .git folder is left out.
                Assert.EndsWith("themes", folder.Dependencies.Single().ItemId.Id);

                var files = ctx.Provider<FileItemProvider>();
                // The result is cast to File to reach FileHash.
                var file = (File)files.Package(new ItemIdentifier("~/css/site.css", ItemProviderIds.FileItemProviderGuid));
                // The hash must equal Core.Helpers.IO.CheckSum computed over the file on disk.
                Assert.Equal(Core.Helpers.IO.CheckSum(System.IO.Path.Combine(css, "site.css"), false), file.FileHash);
                Assert.Single(file.Resources);
                // A file path that does not exist packs to null.
                Assert.Null(files.Package(new ItemIdentifier("~/css/none.css", ItemProviderIds.FileItemProviderGuid)));
                // the site's config lists /bin as a folder of the file provider
                Assert.Equal("/bin", files.AvailableSystemItems().Single(i => i.ItemId.ProviderId == ItemProviderIds.folderItemProviderGuid).Name);
            }
        }

        [Fact]
        public void The_integrity_check_counts_duplicate_property_rows_of_documents_and_media()
        {
            using (var ctx = TestSite.NewContext())
            {
                // Every query returns these two ids, so the count packed below should be 2.
                ctx.Store().QueryResult = new List<int> { 1051, 1052 };
                var item = (DataIntegrityItem)ctx.Provider<DataIntegrityItemProvider>().Package(new ItemIdentifier("InvalidDataCount", ItemProviderIds.DataIntegrityProviderGuid));
                Assert.Equal(2, item.InvalidDataItems);
                // Single means the provider ran exactly one query. That query must cover both the
                // Document and Media node object types.
                var sql = ctx.Store().Queries.Single();
                Assert.Contains(UmbracoNodeObjectTypeIds.Document.ToString(), sql);
                Assert.Contains(UmbracoNodeObjectTypeIds.Media.ToString(), sql);
            }
        }

        [Fact]
        public void Version_items_hash_to_the_running_versions()
        {
            using (var ctx = TestSite.NewContext())
            {
                var provider = ctx.Provider<VersionItemProvider>();
                var host = provider.Package(new ItemIdentifier("UmbracoVersion", ItemProviderIds.VersionItemProviderGuid));
                // The host version item hashes to the running Umbraco version string.
                Assert.Equal(Umbraco.Core.Configuration.UmbracoVersion.Current.ToString(), host.GetHash());
                var addOn = (VersionItem)provider.Package(new ItemIdentifier("CourierVersion", ItemProviderIds.VersionItemProviderGuid));
                // The add-on version item's hash starts with its own Version.
                Assert.StartsWith(addOn.Version.ToString(), addOn.GetHash());
                // Any id other than the two known version names throws IndexOutOfRangeException.
                Assert.Throws<IndexOutOfRangeException>(() => provider.Package(new ItemIdentifier("Other", ItemProviderIds.VersionItemProviderGuid)));
            }
        }
    }
}
