using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using NHibernate.SqlCommand;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Template = Umbraco.Courier.ItemProviders.Template;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    /// <summary>
    /// Creates, looks up and updates templates. Parent links are stored in the master column or in
    /// the node tree, depending on the database layout.
    /// </summary>
    public class TemplateHelper : DataHelperBase
    {
        private readonly CmsNodeHelper _nodeHelper;
        public TemplateHelper(ExecutionContext executionContext) : base(executionContext)
        {
            _nodeHelper = new CmsNodeHelper(executionContext);
        }

        public CmsTemplate Create(Template template, ISession session)
        {
            var item = new CmsTemplate();

            // The node is saved before Update is called, so node.Id exists when Update builds the
            // node path in the older layout.
            var node = _nodeHelper.Create(template.Name, Guid.NewGuid(), NodeObjectTypes.Template, session);

            // SaveAndSetPath gives a root template its path -1,{id} (a plain Save left the placeholder -1).
            _nodeHelper.SaveAndSetPath(node, session);

            item.UmbracoNode = node;

            //update the id of the template so that it can be returned to the caller
            //(typically used by test scenarios)
            template.Id = node.Id;
            template.ItemId.Id = template.Alias;

            return Update(template, item, session);
        }

        /// <summary>
        /// Gets a template by it's alias
        /// </summary>
        /// <param name="alias"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public CmsTemplate Get(string alias, ISession session)
        {
            if (session == null) throw new ArgumentNullException("session");

            if (string.IsNullOrWhiteSpace(alias))
            {
                return null;
            }

            // The cache holds only primary keys; rows are always fetched through the session, so
            // the session's first-level cache can answer repeat requests.
            if (!AliasToPkCache.ContainsKey(alias))
            {
                //if there is no cached template alias, then we'll have to do the lookup against the DB directly
                var exists = session.CreateCriteria<CmsTemplate>()
                    .Add(Restrictions.Eq("Alias", alias))
                    .SetMaxResults(1) //do not want to iterate, could result in a massive performance impact
                    .UniqueResult<CmsTemplate>();

                if(exists == null)
                {
                    return null;
                }

                AliasToPkCache[alias] = exists.Pk;

                return exists;
            }

            //we have the template alias cached so lets use the session get method
            return session.Get<CmsTemplate>(AliasToPkCache[alias]);
        }

        /// <summary>
        /// Gets the template by it's node id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public CmsTemplate Get(int id, ISession session)
        {
            // The join on the node lets this lookup use the node id instead of the template's own
            // primary key.
            if (!IdToPkCache.ContainsKey(id))
            {
                //if there is no cached template id, then we'll have to do the lookup against the DB directly
                var exists = session.CreateCriteria<CmsTemplate>("t")
                    .CreateCriteria("UmbracoNode", "un", JoinType.InnerJoin)
                    .Add(Restrictions.Eq("un.Id", id))
                    .SetMaxResults(1) //do not want to iterate, could result in a massive performance impact
                    .UniqueResult<CmsTemplate>();

                if (exists == null)
                {
                    return null;
                }

                IdToPkCache[id] = exists.Pk;

                return exists;
            }

            //we have the template id cached so lets use the session get method
            return session.Get<CmsTemplate>(IdToPkCache[id]);
        }

        public string GetMasterPageFile(CmsTemplate template)
        {
            // Spaces are removed from the alias, so "My Page" maps to "/My.master" under the
            // master pages path.
            return Settings.masterpagesPath + "/" + template.Alias.Replace(" ", "") + ".master";
        }

        public CmsTemplate Update(Template template, CmsTemplate t, ISession session)
        {
            var oldAlias = t.Alias;
            t.Alias = template.Alias;

            // Design is always overwritten with an empty string here, whatever it held before.
            t.Design = "";

            if (!string.IsNullOrEmpty(template.ParentTemplateAlias))
            {
                var parentTemplate = Get(template.ParentTemplateAlias, session);
                // If the parent alias cannot be found, the parent link is left unchanged and no
                // error is raised.
                if (parentTemplate != null)
                {
                    if (UmbracoCompatibilityHelper.TemplatesUseMasterColumn)
                    {
                        //Umbraco 7+ has a master column on the templates table 
                        t.Master = parentTemplate.UmbracoNode.Id;    
                    }
                    else
                    {
                        t.UmbracoNode.ParentUmbracoNode = parentTemplate.UmbracoNode;
                        // The path is the parent's path with this node's id appended, for example
                        // "-1,1050" plus id 1062 gives "-1,1050,1062".
                        t.UmbracoNode.Path = parentTemplate.UmbracoNode.Path + "," + t.UmbracoNode.Id;
                    }
                }
            }

            t.UmbracoNode.Text = template.Name;

            //clear the template alias cache for this item (if it's there)
            if (AliasToPkCache.ContainsKey(t.Alias))
            {
                // The alias cache entry is removed because the alias may have changed, and a stale
                // entry would point at the wrong row.
                AliasToPkCache.Remove(t.Alias);
            }
            if (oldAlias != null)
            {
                AliasToPkCache.Remove(oldAlias);
            }

            return t;
        }

        public IList<CmsTemplate> GetChildren(int? master, ISession session)
        {
            if (UmbracoCompatibilityHelper.TemplatesUseMasterColumn)
            {
                //uses the master column on the templates table for Umbraco 7
                return session.CreateCriteria<CmsTemplate>()
                              .Add(master.HasValue ? Restrictions.Eq("Master", master) : Restrictions.IsNull("Master"))
                              .List<CmsTemplate>();    
            }
                                                 
            //otherwise uses the umbracoNode path for Umbraco 6
            if (!master.HasValue) master = -1; //NOTE: Nulls are not working in this implementation at the moment
            // A null master becomes -1, which matches templates whose parent node id is -1 in the
            // node tree.
            return session.Query<CmsTemplate>()
                .Where(r => r.UmbracoNode.ParentUmbracoNode.Id == master).ToList();
        }

        //These caches will apply to the remote context only
        private Dictionary<int, int> IdToPkCache
        {
            get
            {
                return (Dictionary<int, int>)
                    ExecutionContext.ContextCache.GetOrAdd(
                    typeof(TemplateHelper).Name + "IdToPkCache",
                    x => new Dictionary<int, int>());
            }
        }

        private Dictionary<string, int> AliasToPkCache
        {
            get
            {
                return (Dictionary<string, int>)
                    ExecutionContext.ContextCache.GetOrAdd(
                    typeof(TemplateHelper).Name + "AliasToPkCache",
                    x => new Dictionary<string, int>());
            }
        }
    }
}
