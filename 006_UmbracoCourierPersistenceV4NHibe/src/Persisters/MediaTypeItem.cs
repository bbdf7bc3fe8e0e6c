/*
 * Lists all media types from the current NHibernate session as a flat set of SystemItem entries
 * keyed by alias. The itemId argument is ignored and every entry is marked childless, so expanding
 * never goes below the top level.
 */
using System.Collections.Generic;
using System.Web;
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

namespace Umbraco.Courier.Persistence.V4.NHibernate.Persisters
{
    [ItemCrud(typeof(MediaType), typeof(NHibernateProvider))]
    public class MediaTypeItem : ItemCrud
    {
        public override List<SystemItem> AvailableItems<T>(ItemIdentifier itemId)
        {
            var session = NHibernateProvider.GetCurrentSession();

            List<CmsContentType> allMedia = MediatypeHelper.GetAllMediaTypes(session);

            List<SystemItem> result = new List<SystemItem>();
            foreach (CmsContentType type in allMedia)
            {
                SystemItem s = new SystemItem();
                s.ItemId = new ItemIdentifier(type.Alias, ProviderIDCollection.mediaTypeItemProviderGuid);
                // The display name is taken from the linked UmbracoNode's Text, not from the
                // alias.
                s.Name = type.UmbracoNode.Text;
                s.Description = type.Description;
                // Uses the same icon as the document type entries.
                s.Icon = "settingDataType.gif";
                s.HasChildren = false;
                result.Add(s);
            }
            return result;
        }
    }
}
