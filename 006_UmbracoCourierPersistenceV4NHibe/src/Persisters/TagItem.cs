/*
 * Converts between numeric tag ids and identifiers of the form tag|||group, implementing
 * IItemCrudWithIDs. GetItemId builds the string from a stored tag. GetSystemId splits the string
 * and looks the tag up again by name and group. Both methods return null when no tag is found.
 */
using System.Linq;
using System.Web;
using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Utility;
using Umbraco.Courier.Providers.RevisionProviders;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.RepositoryProviders;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Persistence.V4.NHibernate.Helpers;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;
using Umbraco.Courier.ItemProviders.ItemProviders;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Persisters
{
    [ItemCrud(typeof(Tag), typeof(NHibernateProvider))]
    public class TagItem : ItemCrud, IItemCrudWithIDs
    {
        public ItemIdentifier GetItemId(object SystemId)
        {
            // SystemId must be a boxed int; any other type throws InvalidCastException.
            int tagId = (int)SystemId;
            var session = NHibernateProvider.GetCurrentSession();
            CmsTag tag = TagHelper.GetTag(tagId, session);
            if (tag == null)
            {
                return null;
            }
            else
            {
                return new ItemIdentifier()
                {
                    ProviderId = ProviderIDCollection.tagItemProviderGuid,
                    Id = tag.Tag + "|||" + tag.Group
                };
            }
        }

        public object GetSystemId(ItemIdentifier itemId)
        {
            // For "red|||colors", IndexOf returns 3, so tag is "red"; Math.Max keeps the length
            // passed to Substring from going negative.
            string tag = itemId.Id.Substring(0, Math.Max(itemId.Id.IndexOf("|||"), 0));
            // Skips the three separator characters, so "red|||colors" gives the group "colors".
            string group = itemId.Id.Substring(itemId.Id.IndexOf("|||") + 3);

            var session = NHibernateProvider.GetCurrentSession();

            CmsTag tagObj = TagHelper.GetTag(tag, group, session);
            if (tagObj == null)
            {
                return null;
            }
            return tagObj.Id;
        }
    }
}
