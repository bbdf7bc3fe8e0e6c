/*
 * Maps the cmsTaskType table to CmsTaskType: an identity key, an alias and the set of tasks that
 * point at each type.
 */
using System.ComponentModel;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.Obsolete("This should not be used anywhere in the code since Courier does not use this data, ensure this is not used!")]
    public class CmsTaskTypeMap : ClassMap<CmsTaskType>
    {
        public CmsTaskTypeMap()
        {
            Table("cmsTaskType");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            Id(x => x.Id)
                .Access.CamelCaseField(Prefix.Underscore)
                .Column("id")
                .GeneratedBy.Identity();
                
            Map(x => x.Alias).Column("alias")
                .Access.CamelCaseField(Prefix.Underscore);
            
            // This set is keyed by taskTypeId, the column that CmsTaskMap writes for its
            // CmsTaskType reference. Because it is inverse, the task side owns the link, and
            // adding a task here alone writes nothing. The set loads lazily, up to 100 collections
            // per query.
            HasMany(x => x.CmsTasks)
                .Access.CamelCaseField(Prefix.Underscore)
                .Cascade.None()
                .Fetch.Select()
                .BatchSize(100)
                .AsSet()
                .Inverse()
                .LazyLoad()
                .KeyColumns.Add("taskTypeId");
        }
    }
}
