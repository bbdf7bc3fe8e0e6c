/*
 * Maps a Courier stylesheet onto a stylesheet entity tied to a node. Create saves a fresh node
 * with a new GUID, then Update copies the alias, content and name. The stylesheet entity itself is
 * left for the caller to save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
	public class StylesheetHelper
	{

		public static CmsStylesheet Create(Stylesheet css, ISession session)
		{
			var stylesheet = new CmsStylesheet();
			var node = CmsNodeHelper.Create(css.Name, Guid.NewGuid(), NodeObjectTypes.Stylesheet, session);
			session.Save(node);
			stylesheet.UmbracoNode = node;
			return Update(css, stylesheet, session);
		}

		public static CmsStylesheet Get(string alias, ISession session)
		{

			var node = CmsNodeHelper.GetNode(alias, NodeObjectTypes.Stylesheet, session);
			if (node == null)
			{
				return null;
			}

			// This is null when the node has no stylesheet attached.
			return node.CmsStylesheets.FirstOrDefault();
		}

		public static List<CmsStylesheetProperty> GetProperties(int id, ISession session)
		{
			// Properties are found through the child nodes whose parent id is the given id, and
			// are flattened into one list.
			var nodes = session.CreateCriteria<UmbracoNode>()
				.Add(Restrictions.Eq("ParentUmbracoNode.Id", id))
				.List<UmbracoNode>();

			var list = new List<CmsStylesheetProperty>();
			foreach (var node in nodes)
			{
				list.AddRange(node.CmsStylesheetPropertys.ToList());
			}

			return list;
		}

		public static CmsStylesheet Update(Stylesheet css, CmsStylesheet stylesheet, ISession session)
		{
			// Filename takes the alias, while the name goes to the node's Text.
			stylesheet.Filename = css.Alias;
			stylesheet.Content = css.Content;
			stylesheet.UmbracoNode.Text = css.Name;
			return stylesheet;

		}
	}
}
