/*
 * Stores and looks up document-type records in an NHibernate session, using Courier's DocumentType
 * item as the source for new or changed rows. A document type is a CmsContentType row tied to an
 * UmbracoNode whose object type is DocumentType. Create saves a fresh node and then passes the
 * record to Update, which copies the scalar fields and resolves the master alias into the master's
 * node id. The Get and GetAll queries then use that node id to walk inheritance. For example, with
 * Article under Page (node 1050), Article is left out of the top-level list, is listed under
 * "Page", and its recursive property list is its own rows followed by Page's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Criterion;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
    public class DocumentTypeHelper
    {
        public static CmsContentType Create(DocumentType doctype, ISession session)
        {
            CmsContentType d = new CmsContentType();
            // The node gets a newly generated Guid, not one taken from the incoming document type.
            UmbracoNode dNode = CmsNodeHelper.Create(doctype.Name, Guid.NewGuid(), NodeObjectTypes.DocumentType, session);

            // The node is saved first so that it is persistent in the session before the content
            // type points at it; the content type record itself is returned by Update without
            // being saved in this method.
            session.Save(dNode);
            d.UmbracoNode = dNode;
            return Update(doctype, d, session);
        }

        public static CmsContentType Update(DocumentType docType, CmsContentType ct, ISession session)
        {
            ct.Alias = docType.Alias;
            // safe turns null or empty text into "", so these three columns never receive null.
            ct.Thumbnail = safe( docType.Thumbnail );
            ct.Icon = safe( docType.Icon );
            ct.Description = safe( docType.Description );

			// Master Document Types
			ct.MasterContentType = 0;

			if (!string.IsNullOrEmpty(docType.MasterDocumentType))
			{
				CmsContentType m = Get(docType.MasterDocumentType, session);

				if (m != null)
				{
					// The master's node id is stored, not its alias; the child queries and the
					// recursive property lookup compare against this value.
					ct.MasterContentType = m.UmbracoNode.Id;
				}
			}

            return ct;
        }

        public static CmsContentType Get(string alias, ISession session)
        {
            // Media types share the CmsContentType table and can carry the same alias, so the loop
            // keeps only the first row whose node is a document type. It returns null when none
            // matches.
            IList<CmsContentType> virtualDocTypes = session.CreateCriteria<CmsContentType>().Add(Restrictions.Eq("Alias", alias)).List<CmsContentType>();
            foreach (CmsContentType dt in virtualDocTypes)
            {
                if (dt.UmbracoNode.NodeObjectType.Value == NodeObjectTypes.DocumentType)
                {
                    return dt;
                }
            }
            return null;
        }

        public static CmsContentType Get(int id, ISession session)
        {
            // Matches on node id alone, without checking the object type, and returns the first
            // row or null.
            CmsContentType dtype = session.CreateCriteria<CmsContentType>().Add(Restrictions.Eq("UmbracoNode.Id", id)).List<CmsContentType>().FirstOrDefault();
            return dtype;
        }

        public static List<CmsContentType> GetAllDocumentTypes(ISession session)
        {
			// Only document types with MasterContentType 0 or less are returned, which are the
			// top-level types without a master.
			List<CmsContentType> types = session.Query<CmsContentType>().Where(x => x.UmbracoNode.NodeObjectType.Value == NodeObjectTypes.DocumentType && x.MasterContentType <= 0).ToList();
            return types;
        }

		public static List<CmsContentType> GetAllDocumentTypes(string parentAlias, ISession session)
		{
			CmsContentType parent = Get(parentAlias, session);

			if (parent == null)
			{
				// An unknown parent alias gives an empty list rather than null.
				return new List<CmsContentType>();
			}

			// Returns the direct children only, the types whose stored master id equals the
			// parent's node id, not deeper descendants.
			List<CmsContentType> types = session.Query<CmsContentType>().Where(x => x.UmbracoNode.NodeObjectType.Value == NodeObjectTypes.DocumentType && x.MasterContentType == parent.UmbracoNode.Id).ToList();
			return types;
		}

        /// <summary>
        /// Gets the document type records of the node specified by its id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public static List<CmsDocumentType> GetDocTypes(int id, ISession session)
        {
            List<CmsDocumentType> documentTypes = new List<CmsDocumentType>();
            // session.Get returns null when no node has this id, and the method then returns the
            // empty list.
            UmbracoNode docTypeNode = session.Get<UmbracoNode>(id);
            if (docTypeNode != null)
            {
                documentTypes = docTypeNode.CmsDocumentTypes.ToList();
            }
            return documentTypes;
        }

        public static List<CmsTab> GetTabs(int id, ISession session)
        {
            var tabs = session.CreateCriteria<CmsTab>().Add(Restrictions.Eq("ContenttypeNodeId", id)).List<CmsTab>().ToList();
            return tabs;
        }

        public static CmsTab GetTabWithCaption(string caption, int documentID, ISession session)
        {
            // Both the content type node id and the exact caption must match; the first tab found
            // is returned, or null.
            var tabs = session.CreateCriteria<CmsTab>().Add(Restrictions.Eq("ContenttypeNodeId", documentID)).Add(Restrictions.Eq("Text", caption)).List<CmsTab>().ToList();
            CmsTab tab = tabs.FirstOrDefault();
            return tab;
        }
        public static List<CmsContentTypeAllowedContentType> AllowedContentTypes(int id, ISession session)
        {
			// The filter is on the entity's Id property, compared with the id passed in.
			var allowedTypes = session.CreateCriteria<CmsContentTypeAllowedContentType>().Add(Restrictions.Eq("Id", id)).List<CmsContentTypeAllowedContentType>().ToList();
            return allowedTypes;
        }

        /// <summary>
        /// Gets the property types for a the document type specified by it's id and recursivly through MasterDocumentTypes if any exist
        /// </summary>
        /// <param name="contentTypeId"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public static IList<CmsPropertyType> GetResursivePropertyTypes(int contentTypeId, ISession session)
        {
            // contentTypeId must belong to an existing content type, because the private overload
            // reads contentType.UmbracoNode without a null check.
            var contentType = Get(contentTypeId, session);
            return GetPropertyTypes(contentType, session, true).ToList();
        }

		/// <summary>
		/// Gets the property types for a the document type specified by it's id
		/// </summary>
		/// <param name="contentTypeId"></param>
		/// <param name="session"></param>
		/// <returns></returns>
		public static IList<CmsPropertyType> GetPropertyTypes(int contentTypeId, ISession session)
		{
			var contentType = Get(contentTypeId, session);
			return GetPropertyTypes(contentType, session, false).ToList();
		}

        /// <summary>
        /// Returns the property types, and can be recursive which will retrive every property typ for the inherited document types
        /// </summary>
        /// <param name="contentType"></param>
        /// <param name="session"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
		private static IEnumerable<CmsPropertyType> GetPropertyTypes(CmsContentType contentType, ISession session, bool recursive)
		{
            // The rows for this type are loaded first, so in recursive mode the type's own
            // properties come before those of its masters.
            var items = session.CreateCriteria<CmsPropertyType>().Add(Restrictions.Eq("ContentTypeId", contentType.UmbracoNode.Id)).List<CmsPropertyType>().ToList();
            if (recursive && contentType.MasterContentType > 0)
            {
                var master = Get(contentType.MasterContentType, session);
                if (master != null)
                {
                    // Each master level calls back into this method, and the chain stops at a type
                    // whose MasterContentType is 0 or less, or whose master id no longer resolves.
                    items.AddRange(GetPropertyTypes(master, session, true));
                }
            }
			return items;
		}

        private static string safe(string s)
        {
            return string.IsNullOrEmpty(s) ? "" : s;
        }

    }
}
