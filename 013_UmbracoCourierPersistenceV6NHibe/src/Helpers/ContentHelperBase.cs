/*
 * Builds and updates the NHibernate entity rows behind a content item while it is persisted.
 * DataHelperBase only stores the execution context. ContentHelperBase builds its helpers from that
 * context and uses them to find or create the node, set its parent, user and content type, and
 * prepare a new content version. Subclasses supply the two object type guids that decide which
 * node and content type rows are matched. The three-argument Create falls through to the
 * two-argument one when no content exists, and Update copies name, sort order and parent onto a
 * node that is already loaded; all work runs through the caller's session.
 */
using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using NHibernate;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public class DataHelperBase
    {
        public DataHelperBase(Core.ExecutionContext executionContext)
        {
            ExecutionContext = executionContext;

        }

        protected Core.ExecutionContext ExecutionContext
        {
            get;
            private set;
        }
    }

    public abstract class ContentHelperBase<T> : DataHelperBase
        where T : ContentBase
    {
        #region Constructor
        /// <summary>
        /// All five helpers are built from the same execution context, so they share it with this
        /// instance.
        /// </summary>
        protected ContentHelperBase(Core.ExecutionContext executionContext) : base(executionContext)
        {
            ContentTypeHelper = new ContentTypeHelper(executionContext);
            ContentHelper = new ContentHelper(executionContext);
            NodeHelper = new CmsNodeHelper(executionContext);
            DocTypeHelper = new DocumentTypeHelper(executionContext);
            UserHelper = new UserHelper(executionContext);
        }
        #endregion

        protected ContentHelper ContentHelper
        {
            get;
            private set;
        }

        protected ContentTypeHelper ContentTypeHelper
        {
            get;
            private set;
        }
        protected UserHelper UserHelper { get; private set; }

        /// <summary>
        /// Object type guid that NodeHelper uses to look up and create the node for this kind of
        /// content; each subclass supplies it.
        /// </summary>
        protected abstract Guid NodeObjectType { get; }

        protected CmsNodeHelper NodeHelper { get; private set; }
        protected DocumentTypeHelper DocTypeHelper { get; private set; }
        /// <summary>
        /// Object type guid passed to ContentTypeHelper.Get, so the content type alias is only
        /// matched among types of this kind.
        /// </summary>
        protected abstract Guid ContentTypeNodeObjectType { get; }

        /// <summary>
        /// Returns an unsaved version. With no existing content it delegates to the two-argument
        /// Create, which builds a new node and content row. Otherwise the version points at
        /// existingContent after its node is refreshed and reparented. A null content or session
        /// throws ArgumentNullException.
        /// </summary>
        protected CmsContentVersion Create(ContentBase content, CmsContent existingContent, ISession session)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            //if there's no existing content found, we have to create it. If not we update it
            if (existingContent == null)
            {
                return Create(content, session);
            }
            
            //do a refresh first
            session.Refresh(existingContent.UmbracoNode);

            //since we've got content, just use the content's node
            var umbracoNode = existingContent.UmbracoNode;

            // Reparenting runs after the refresh, so it works on the node's current database state
            // rather than a stale copy held in the session.
            NodeHelper.TryUpdateParentNode(umbracoNode, content.ParentUniqueId, session);

            //Check if we are updating our content objects unique id from the existing
            content.UniqueId = umbracoNode.UniqueId.Value;
            // The stored node's UniqueId overrides the incoming one, so the content and its item
            // id end up keyed to the node in the database; .Value throws if the node has no
            // UniqueId.
            content.ItemId.Id = umbracoNode.UniqueId.Value.ToString();

            // Nothing here saves the version through the session; it is only built and returned.
            var newVersion = new CmsContentVersion
            {
                CmsContent = existingContent,
                VersionDate = Umbraco.Courier.Core.Helpers.Sql.ValidDateTime(DateTime.Now),
                VersionId = Guid.NewGuid()
            };

            return newVersion;
        }

        protected CmsContentVersion Create(ContentBase content, ISession session)
        {
            // Guid.Empty skips the lookup so a new node can be created; a non-empty id that
            // already matches a node of this object type throws instead of overwriting it.
            var umbracoNode = content.UniqueId == Guid.Empty ? null : NodeHelper.GetNode(content.UniqueId, this.NodeObjectType, session);
            if (umbracoNode != null)
            {
                throw new InvalidOperationException("The node with id " + content.UniqueId + " already exists");
            }

            umbracoNode = NodeHelper.Create(content.Name, content.UniqueId, NodeObjectType, session);
            // This CreateDate is reused below as the version date, so the node and its first
            // version share one timestamp.
            umbracoNode.CreateDate = Umbraco.Courier.Core.Helpers.Sql.ValidDateTime(DateTime.Now);

            NodeHelper.TryUpdateParentNode(umbracoNode, content.ParentUniqueId, session);

            //Check if we are updating our content objects unique id from the existing
            content.UniqueId = umbracoNode.UniqueId.Value;
            content.ItemId.Id = umbracoNode.UniqueId.Value.ToString();

            // A null or empty user name, or a name GetUser does not find, leaves the node's user
            // untouched.
            var user = string.IsNullOrEmpty(content.User) ? null : UserHelper.GetUser(content.User, session);
            if (user != null)
            {                
                umbracoNode.User = user;
            }
         
            // Throws if the alias matches no content type of ContentTypeNodeObjectType; the node
            // built above is not removed here.
            var contentType = ContentTypeHelper.Get(content.ContentTypeAlias, ContentTypeNodeObjectType, session);
            if (contentType == null)
            {
                throw new InvalidOperationException("Could not fetch content type with alias: '" + content.ContentTypeAlias + "'.");
            }

            // The version references this new content row, which links node and content type, so
            // the whole new graph reaches the caller through the returned version.
            var cmsContent = new CmsContent
            {
                UmbracoNode = umbracoNode,
                CmsContentType = contentType
            };

            var newVersion = new CmsContentVersion
            {
                CmsContent = cmsContent,
                VersionDate = umbracoNode.CreateDate,
                VersionId = Guid.NewGuid()
            };

            return newVersion;
        }

        /// <summary>
        /// Checks all arguments, fills in a missing CreateDate, then copies name, sort order and
        /// parent from the serialized item onto the existing node and returns the same cmsContent
        /// instance.
        /// </summary>
        public virtual CmsContent Update(T content, CmsContent cmsContent, ISession session)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            if (cmsContent == null)
            {
                throw new ArgumentNullException("cmsContent");
            }

            if (cmsContent.UmbracoNode == null)
            {
                throw new ArgumentNullException("cmsContentVersion.UmbracoNode");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            //check for a new date, which should never happen
            if (cmsContent.UmbracoNode.CreateDate == default(DateTime))
            {
                cmsContent.UmbracoNode.CreateDate = Umbraco.Courier.Core.Helpers.Sql.ValidDateTime(DateTime.Now);
            }

            //Update the content with info from the content serializer which always has what we need
            cmsContent.UmbracoNode.Text = content.Name;
            cmsContent.UmbracoNode.SortOrder = content.SortOrder;
            NodeHelper.TryUpdateParentNode(cmsContent.UmbracoNode, content.ParentUniqueId, session);

            return cmsContent;
        } 
    }
}
