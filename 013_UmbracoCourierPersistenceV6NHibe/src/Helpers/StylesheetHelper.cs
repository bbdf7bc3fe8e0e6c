/*
 * Creates, finds and updates stylesheet records through an NHibernate session. Each stylesheet is
 * tied to an Umbraco node whose Text holds the stylesheet's name. Create first saves a new node
 * and then fills in the stylesheet through Update. Get finds a record either by node id or by that
 * node text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using global::NHibernate;
using global::NHibernate.Criterion;
using global::NHibernate.Linq;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public class StylesheetHelper : DataHelperBase
    {

        private readonly CmsNodeHelper _nodeHelper;

        public StylesheetHelper(ExecutionContext executionContext) : base(executionContext)
        {
            _nodeHelper = new CmsNodeHelper(executionContext);
        }

        /// <summary>
        /// The node is saved with a fresh GUID before it is attached. Update then copies the
        /// fields, but the CmsStylesheet itself is not saved here.
        /// </summary>
        public CmsStylesheet Create(Stylesheet css, ISession session)
        {
            var stylesheet = new CmsStylesheet();
            var node = _nodeHelper.Create(css.Name, Guid.NewGuid(), NodeObjectTypes.Stylesheet, session);
            session.Save(node);
            stylesheet.UmbracoNode = node;
            return Update(css, stylesheet, session);
        }

        /// <summary>
        /// A value that parses as an integer is always matched against NodeId, never against a
        /// name. So a stylesheet named "12" is looked up as node 12.
        /// </summary>
        public CmsStylesheet Get(string alias, ISession session)
        {
            int pk;
            if (int.TryParse(alias, out pk))
            {
                return session.CreateCriteria<CmsStylesheet>()
                    .Add(Restrictions.Eq("NodeId", pk))
                    .SetMaxResults(1)
                    .UniqueResult<CmsStylesheet>();
            }

            // Joins to the node and matches its Text, which Update sets to the stylesheet's Name.
            return session.CreateCriteria<CmsStylesheet>("ss")
                .CreateCriteria("UmbracoNode", "un")
                .Add(Restrictions.Eq("un.Text", alias))
                .SetMaxResults(1)
                .UniqueResult<CmsStylesheet>();

        }

        /// <summary>
        /// Returns the properties whose node's parent node has the given id.
        /// </summary>
        public List<CmsStylesheetProperty> GetProperties(int id, ISession session)
        {
            return session.Query<CmsStylesheetProperty>().Where(x => x.UmbracoNode.ParentUmbracoNode.Id == id).ToList();
        }

        /// <summary>
        /// Only changes the tracked objects: the alias becomes the filename, and the name goes onto
        /// the node's Text. Nothing is saved here.
        /// </summary>
        public CmsStylesheet Update(Stylesheet css, CmsStylesheet stylesheet, ISession session)
        {
            stylesheet.Filename = css.Alias;
            stylesheet.Content = css.Content;
            stylesheet.UmbracoNode.Text = css.Name;
            return stylesheet;

        }
    }
}
