/*
 * Persists and reads media items by building on ContentItemPersister, which receives the media
 * object type, provider id, description and icon from the overrides here. PersistItem lets the
 * base class store the item first. It then finds the media version, by Guid when the item's Id
 * parses as one and by file name otherwise, and creates or updates its node, content, media and
 * version entities. RetrieveItem uses the same Guid-or-file-name lookup and maps the node through
 * CreateAndMapProperties. It then adds the content type alias and, when present, the media path.
 */
using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using NHibernate;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    /// <summary>
    /// Represents a persister for media items
    /// </summary>
    [ItemCrud(typeof(Media), typeof(NHibernateProvider))]
    public class MediaItem : ContentItemPersister<Media>
    {
        // Deleting is not offered for this item type (as for the other persisters); nothing in the program calls it.
        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }

        protected override Guid ContentObjectType { get { return NodeObjectTypes.Media; } }

        protected override Guid ContentItemProviderId
        {
            get { return ProviderIDCollection.mediaItemProviderGuid; }
        }

        protected override string SystemItemDescription
        {
            get { return "Media"; }
        }

        protected override string SystemItemIcon
        {
            get { return "icon-picture"; }
        }

        public override Media PersistItem(Media item)
        {
            // The base persist runs first, and the rest of this method works from the item it
            // returns.
            item = base.PersistItem(item);

            var session = GetCurrentSession();

            Guid uniqueId;
            // An Id that is not a Guid becomes Guid.Empty, which sends the lookup below to the
            // file-name search.
            if (!Guid.TryParse(item.ItemId.Id, out uniqueId))
            {
                uniqueId = Guid.Empty;
            }

            var mediaEntity = uniqueId != Guid.Empty ? 
                MediaHelper.GetMediaVersion(uniqueId, session) : 
                MediaHelper.GetMediaVersionFromFileName(item.ItemId.Id, session);

            if (mediaEntity == null)
            {
                mediaEntity = MediaHelper.Create(item, session);
                // Entities are saved from the node outward: node, content, optional media row,
                // then the version itself.
                session.Save(mediaEntity.CmsContent.UmbracoNode);
                session.Save(mediaEntity.CmsContent);
                if (mediaEntity.CmsMedia != null)
                {
                    session.Save(mediaEntity.CmsMedia);
                }

                session.Save(mediaEntity);

            }
            else
            {
                mediaEntity = MediaHelper.UpdateVersion(item,mediaEntity, session);
                session.Update(mediaEntity.CmsContent.UmbracoNode);
                session.Update(mediaEntity.CmsContent);

                if (mediaEntity.CmsMedia != null)
                {
                    // SaveOrUpdate lets NHibernate insert a media row that has not been stored
                    // yet, or update one that has.
                    session.SaveOrUpdate(mediaEntity.CmsMedia);
                }

                session.Update(mediaEntity);
            }

            return item;
        }

        public override Media RetrieveItem(ItemIdentifier itemId)
        {
            var session = GetCurrentSession();
            
            Guid uniqueId;
            // Here a parsed Guid, even an empty one, goes to GetMediaVersion, and only a non-Guid
            // Id falls back to the file-name search.
            var versioned = Guid.TryParse(itemId.Id, out uniqueId)
                                ? MediaHelper.GetMediaVersion(uniqueId, session)
                                : MediaHelper.GetMediaVersionFromFileName(itemId.Id, session);

            // A missing version, missing content, or a node whose path starts with "-1,-21" is
            // reported as not found.
            if (versioned == null || versioned.CmsContent == null || versioned.CmsContent.UmbracoNode.Path.StartsWith("-1,-21"))
            {
                return null;
            }

            var retMedia = CreateAndMapProperties(itemId, versioned.CmsContent.UmbracoNode, session);
            retMedia.ContentTypeAlias = versioned.CmsContent.CmsContentType.Alias;

            if (versioned.CmsMedia != null)
            {
                retMedia.MediaPath = versioned.CmsMedia.MediaPath;
            }

            return retMedia;
        }
    }
}
