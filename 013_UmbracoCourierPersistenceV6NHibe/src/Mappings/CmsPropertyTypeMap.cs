/*
 * Maps cmsPropertyType to CmsPropertyType: an identity key, its scalar settings, two columns
 * mapped only under compatibility flags, an owned set of tag relationships, and links to its group
 * and content type.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class CmsPropertyTypeMap : ClassMap<CmsPropertyType>
    {
        public CmsPropertyTypeMap()
        {
            Table("cmsPropertyType");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            Id(x => x.Id).Access.CamelCaseField(Prefix.Underscore).Column("id").GeneratedBy.Identity();
            Map(x => x.Alias).Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.DataTypeId).Column("dataTypeId").Access.CamelCaseField(Prefix.Underscore);
            // UniqueId and HelpText are mapped only when their flags are true as the map is built;
            // otherwise every query and write skips them.
            if (UmbracoCompatibilityHelper.PropertyTypesHaveUniqueIds)
                Map(x => x.UniqueId).Column("uniqueID").Access.CamelCaseField(Prefix.Underscore);
            if (UmbracoCompatibilityHelper.PropertyTypesHaveHelpText)
                Map(x => x.HelpText).Column("helpText").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.Description).Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.Mandatory).Column("mandatory").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.Name).Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.SortOrder).Column("sortOrder").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.ValidationRegExp).Column("validationRegExp").Access.CamelCaseField(Prefix.Underscore);
            // Inverse means the set never writes the key column itself; AllDeleteOrphan deletes
            // each relationship removed from the set or left when the property type is deleted.
            HasMany(x => x.CmsTagRelationships).Access.CamelCaseField(Prefix.Underscore).Cascade.AllDeleteOrphan().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("[propertyTypeId]");
            References(x => x.CmsPropertyTypeGroup).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().Columns("propertyTypeGroupId");
            // PropertyRef joins contentTypeId to the column behind CmsContentType's UmbracoNode
            // property, not to that type's own key.
            References(x => x.CmsContentType).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Unique().LazyLoad().Column("contentTypeId").PropertyRef(type => type.UmbracoNode);
        }
    }
}
