/*
 * Maps the cmsTask table to CmsTask: a database-generated id, three plain columns and four
 * many-to-one links to a task type, a node and two users. No link cascades or joins, so related
 * rows are loaded by separate selects only when touched and are never saved along with the task.
 */
using System.ComponentModel;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.Obsolete("This should not be used anywhere in the code since Courier does not use this data, ensure this is not used!")]
    public class CmsTaskMap : ClassMap<CmsTask>
    {
        public CmsTaskMap()
        {
            Table("cmsTask");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            // The database assigns the id on insert, so NHibernate must run the insert at save
            // time to learn it.
            Id(x => x.Id)
                .Access.CamelCaseField(Prefix.Underscore)
                .Column("id")
                .GeneratedBy.Identity();
                
            Map(x => x.Closed).Column("closed")
                .Access.CamelCaseField(Prefix.Underscore);
            // No column is named here, so Comment and DateTime use columns with the same names as
            // the properties.
            Map(x => x.Comment)
                .Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.DateTime)
                .Access.CamelCaseField(Prefix.Underscore);
                
            References(x => x.CmsTaskType)
                .Access.CamelCaseField(Prefix.Underscore)
                .Cascade.None()
                .Fetch.Select()
                .Columns("taskTypeId");
                
            References(x => x.UmbracoNode)
                .Access.CamelCaseField(Prefix.Underscore)
                .Cascade.None()
                .Fetch.Select()
                .Columns("nodeId");
                
            References(x => x.UmbracoUser)
                .Access.CamelCaseField(Prefix.Underscore)
                .Cascade.None()
                .Fetch.Select()
                .Columns("parentUserId");
                
            // UmbracoUser_ follows userId, while UmbracoUser above follows parentUserId.
            References(x => x.UmbracoUser_)
                .Access.CamelCaseField(Prefix.Underscore)
                .Cascade.None()
                .Fetch.Select()
                .Columns("userId");
        }
    }
}
