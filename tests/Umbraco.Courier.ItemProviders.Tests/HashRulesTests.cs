/*
 * Pins down which fields feed the change-detection hash of property data, tag relations, and
 * content types and their folders. Each test builds values that differ in one respect and compares
 * their GetHash results. Property order, culture, icons, list order and tag relations with no tags
 * must leave the hash unchanged, while values, tags and unique ids must change it. The helpers
 * share one node id and one data type id, so only the part under test varies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Umbraco.Courier.Core;
using Xunit;

namespace Umbraco.Courier.ItemProviders.Tests
{
    /// <summary>The hash two environments compare to decide whether an item changed.</summary>
    public class HashRulesTests
    {
        /// <summary>
        /// These ids are created once and shared by every helper-built value, so they point at the
        /// same node, properties and data type.
        /// </summary>
        private static readonly Guid Node = Guid.NewGuid(), Prop1 = Guid.NewGuid(), Prop2 = Guid.NewGuid(), DataType = Guid.NewGuid();

        private static ContentPropertyData Data(params ContentProperty[] values)
        {
            var data = new ContentPropertyData { ContentUniqueId = Node, ContentTypeAlias = "page", NodeObjectType = UmbracoNodeObjectTypeIds.Document, Published = true };
            data.Data.AddRange(values);
            return data;
        }

        private static ContentProperty Value(string alias, Guid uniqueId, object value)
        {
            return new ContentProperty { Alias = alias, UniqueId = uniqueId, DataType = DataType, DBType = "Nvarchar", Value = value };
        }

        [Fact]
        public void Property_data_hashes_by_value_regardless_of_order_and_culture()
        {
            var a = Data(Value("title", Prop1, "Home"), Value("price", Prop2, 12.5m)).GetHash();
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Under da-DK, 12.5 prints with a comma as the decimal separator, and the
                // properties are also given in reverse order. An equal hash shows that neither
                // culture formatting nor property order affects it.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
                Assert.Equal(a, Data(Value("price", Prop2, 12.5m), Value("title", Prop1, "Home")).GetHash());
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            Assert.NotEqual(a, Data(Value("title", Prop1, "Home"), Value("price", Prop2, 13m)).GetHash());
            // the property type's unique id counts (property types carry unique ids on this host)
            Assert.NotEqual(a, Data(Value("title", Guid.NewGuid(), "Home"), Value("price", Prop2, 12.5m)).GetHash());
        }

        private static TagRelations Tags(params TagRelation[] relations)
        {
            return new TagRelations { AssociatedNodeId = Node, AssociatedNodeObjectType = UmbracoNodeObjectTypeIds.Document, PropertyTagRelations = new List<TagRelation>(relations) };
        }

        private static TagRelation Rel(string alias, params string[] tags)
        {
            // Each tag is put in the default group; below, the order of tags within a relation and
            // the order of relations both vary.
            var r = new TagRelation(Node, alias);
            foreach (var t in tags) r.Tags.Add(new Tag("default", t, 0));
            return r;
        }

        [Fact]
        public void Tag_relations_hash_by_alias_and_tags_in_any_order()
        {
            var a = Tags(Rel("tags", "a", "b"), Rel("keywords", "x")).GetHash();
            // A relation with no tags adds nothing to the hash, and neither relation order nor tag
            // order matters.
            Assert.Equal(a, Tags(Rel("keywords", "x"), Rel("tags", "b", "a"), Rel("empty")).GetHash());
            Assert.NotEqual(a, Tags(Rel("tags", "a", "c"), Rel("keywords", "x")).GetHash());
        }

        [Fact]
        public void Content_types_and_folders_hash_with_their_unique_id_but_not_icons_or_list_order()
        {
            var id = Guid.NewGuid();
            // Builds document types that differ only in unique id, icon and the order of allowed
            // child types.
            Func<Guid, string, string[], string> hash = (uniqueId, icon, children) =>
                new DocumentType { Alias = "page", Name = "Page", UniqueId = uniqueId, Icon = icon, AllowedChildContentTypes = new List<string>(children) }.GetHash();

            var a = hash(id, "icon-a", new[] { "news", "article" });
            Assert.Equal(a, hash(id, "icon-b", new[] { "article", "news" }));
            Assert.NotEqual(a, hash(Guid.NewGuid(), "icon-a", new[] { "news", "article" }));
            // Folders also hash by unique id: the same name with different ids gives different
            // hashes.
            Assert.NotEqual(new DocumentTypeContainer { Name = "Folder", UniqueId = id }.GetHash(), new DocumentTypeContainer { Name = "Folder", UniqueId = Guid.NewGuid() }.GetHash());
        }
    }
}
