/*
 * Maps cmsTags to CmsTag: an identity key, group, parent id and tag text, plus an owned set of tag
 * relationships keyed by tagId.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class CmsTagMap : ClassMap<CmsTag>
    {
        public CmsTagMap()
        {
            Table("cmsTags");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            Id(x => x.Id).Access.CamelCaseField(Prefix.Underscore).Column("id").GeneratedBy.Identity();
            // The brackets pass into the SQL as written, because group is a reserved SQL word.
            Map(x => x.Group).Column("[group]").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.ParentId).Column("parentId").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.Tag).Column("tag").Access.CamelCaseField(Prefix.Underscore);
            // Removing a relationship from the set, or deleting the tag, deletes that relationship
            // row.
            HasMany(x => x.CmsTagRelationships).Access.CamelCaseField(Prefix.Underscore).Cascade.AllDeleteOrphan().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("tagId");
        }
    }
}
