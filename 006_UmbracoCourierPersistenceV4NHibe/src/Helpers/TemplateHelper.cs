/*
 * Maps Courier templates onto template entities tied to nodes, and reads them back by alias, node
 * id or master. Create saves a new node with a fresh GUID before Update copies the alias, design,
 * name and master link. The template entity itself is not saved here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
	public class TemplateHelper
	{
		public static CmsTemplate Create(Template template, ISession session)
		{
			var t = new CmsTemplate();
			var node = CmsNodeHelper.Create(template.Name, Guid.NewGuid(), NodeObjectTypes.Template, session);
			session.Save(node);
			t.UmbracoNode = node;
			return Update(template, t, session);
		}


		public static CmsTemplate Get(string alias, ISession session)
		{
			var templates = session.CreateCriteria<CmsTemplate>()
				.Add(Restrictions.Eq("Alias", alias))
				.List<CmsTemplate>();

			var template = templates.FirstOrDefault();
			return template;
		}

	    public static CmsTemplate Get(int id, ISession session)
	    {
            // The id is the node id; the node's first template, or null, is returned.
            var node = session.Get<UmbracoNode>(id);
            if (node != null)
            {
                return node.CmsTemplates.FirstOrDefault();
            }
	        return null;
	    }
        
        public static string GetMasterPageFile(CmsTemplate template)
        {
           // Spaces are removed from the alias, so "Home Page" gives masterpagesPath +
           // "/HomePage.master".
           return Settings.masterpagesPath + "/" + template.Alias.Replace(" ","") + ".master";
        }

		public static CmsTemplate Update(Template template, CmsTemplate t, ISession session)
		{
			t.Alias = template.Alias;
			t.Design = template.Design;
			
			// The parent is looked up by ParentTemplateAlias, and Master stores the parent's node
			// id. When ParentTemplateId is not positive or no parent is found, Master is left
			// unchanged.
			if (template.ParentTemplateId > 0)
			{
				var parent = TemplateHelper.Get(template.ParentTemplateAlias, session);
				if (parent != null)
				{
					t.Master = parent.UmbracoNode.Id;
				}
			}
			t.UmbracoNode.Text = template.Name;
			return t;
		}

        public static IList<CmsTemplate> GetChildren(int? master, ISession session)
        {
            var query = session.CreateCriteria<CmsTemplate>();
            ICriterion crit;
            // A null master selects top-level templates through an IS NULL test.
            if (master != null)
            {
                crit = Restrictions.Eq("Master", master);
            }
            else
            {
                crit = Restrictions.IsNull("Master");
            }
            return query.Add(crit).List<CmsTemplate>();

        }
	}
}
