/*
 * Maps UmbracoAccessRule to umbracoAccessRule: an assigned id, required date and rule columns, and
 * a many-to-one link to its access record through accessId.
 */
using System;
using System.Linq;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using FluentNHibernate.Mapping;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class UmbracoAccessRuleMap : ClassMap<UmbracoAccessRule>
    {
        public UmbracoAccessRuleMap()
        {
            Table("umbracoAccessRule");
            // OptimisticLock.None, so updates carry no version or column check in their WHERE
            // clause.
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);

            // GeneratedBy.Assigned means NHibernate never creates the id, so _id must already hold
            // a value before the rule is saved.
            Id(x => x.Id)
                .Access.CamelCaseField(Prefix.Underscore)
                .Column("id")
                .GeneratedBy.Assigned();
            Map(x => x.CreateDate).Column("createDate").Not.Nullable().Access.CamelCaseField(Prefix.Underscore);
            // Both rule columns are capped at 255 characters and required, like the two date
            // columns around them.
            Map(x => x.RuleType).Length(255).Column("ruleType").Not.Nullable().Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.RuleValue).Length(255).Column("ruleValue").Not.Nullable().Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.UpdateDate).Column("updateDate").Not.Nullable().Access.CamelCaseField(Prefix.Underscore);
            // Cascade.SaveUpdate means saving a rule also saves the referenced access record;
            // deleting a rule leaves the access record in place.
            References(x => x.UmbracoAccess).Access.CamelCaseField(Prefix.Underscore).Cascade.SaveUpdate().Fetch.Select().Columns("accessId");
        }
    }
}
