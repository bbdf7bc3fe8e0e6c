/*
 * Persists member types through ContentTypePersisterBase, supplying the provider id, the node
 * object type, no container type (Guid.Empty) and member-type flags for unique ids. Persist and
 * retrieve are extended to carry each property's member settings, "can edit" and "show on
 * profile". These settings are held in CmsMemberType rows keyed by property type id. Property and
 * tab Guids use the stored value when the flags allow it. Otherwise they are computed from a
 * string built from the alias or tab text, the content type and its node object type.
 */
using System;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;
using NHibernate;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    /// <summary>
    /// Represents a persister for member types
    /// </summary>
    [ItemCrud(typeof(MemberType), typeof(NHibernateProvider))]
    public class MemberTypeItem : ContentTypePersisterBase<MemberType>
    {
        protected override Guid ItemProviderId
        {
            get { return ItemProviderIds.memberTypeItemProviderGuid; }
        }

        protected override Guid UmbracoNodeObjectType
        {
            get { return UmbracoNodeObjectTypeIds.MemberType; }
        }

        protected override Guid ContainerTypeId
        {
            get { return Guid.Empty; }
        }

        protected override bool UseUniquePropertyTypeIds
        {
            get { return UmbracoCompatibilityHelper.MemberTypePropertyTypesHaveUniqueIds; }
        }

        protected override ContentTypeHelperBase<MemberType> ContentTypeCompositionHelper
        {
            get
            {
                return MemberTypeHelper;
            }
        }

        /// <summary>
        /// After the base behaviour, writes the member property settings (can edit, show on
        /// profile) of each property the item names.
        /// </summary>
        protected override MemberType PerformPersistItem(MemberType docType, CmsContentType contentTypeEntity, ISession session)
        {
            // The base persist runs first, and the loop below matches against
            // contentTypeEntity.PropertyTypes as it stands after that call.
            docType = base.PerformPersistItem(docType, contentTypeEntity, session);

            var existing = MemberTypeHelper.GetMemberPropertyTypes(contentTypeEntity, session);
            foreach (var memberProp in docType.MemberProperties)
            {
                var propertyType = contentTypeEntity.PropertyTypes.FirstOrDefault(x => x.Alias == memberProp.Alias);
                // A member setting whose alias has no property type on the entity is skipped
                // silently.
                if (propertyType == null) continue;
                // An existing row for the property type is reused, otherwise a new row tied to
                // this node is built; SaveOrUpdate then inserts or updates it. Rows for properties
                // not named in MemberProperties are left untouched.
                var row = existing.FirstOrDefault(x => x.PropertytypeId == propertyType.Id)
                          ?? new CmsMemberType { UmbracoNode = contentTypeEntity.UmbracoNode, PropertytypeId = propertyType.Id };
                row.MemberCanEdit = memberProp.IsEditable;
                row.ViewOnProfile = memberProp.IsVisible;
                session.SaveOrUpdate(row);
            }

            return docType;
        }

        protected override MemberType PerformRetrieveItem(ItemIdentifier itemId, CmsContentType contentType, ISession session)
        {
            var retType = base.PerformRetrieveItem(itemId, contentType, session);

            // Properties are sorted by alias, but matching is by Id, so MemberProperties follow
            // the order of the rows from GetMemberPropertyTypes.
            var propertyTypes = contentType.PropertyTypes.OrderBy(x => x.Alias).ToArray();

            var memberPropertyTypes = MemberTypeHelper.GetMemberPropertyTypes(contentType, session);
            foreach (var memberPropertyType in memberPropertyTypes)
            {
                var propertyType = propertyTypes.FirstOrDefault(x => x.Id == memberPropertyType.PropertytypeId);
                // Rows whose property type no longer exists on the content type are dropped.
                if (propertyType != null)
                {
                    var memberProp = new MemberTypeProperty()
                    {
                        Alias = propertyType.Alias,
                        IsEditable = memberPropertyType.MemberCanEdit,
                        IsVisible = memberPropertyType.ViewOnProfile,
                    };
                    retType.MemberProperties.Add(memberProp);
                }
            }

            return retType;
        }

        protected override Guid AssignPropertyUniqueId(CmsPropertyType pt, CmsContentType contentType)
        {
            // The stored Guid is used only when the member flag is on and the value is not empty;
            // otherwise one is computed.
            return UmbracoCompatibilityHelper.MemberTypePropertyTypesHaveUniqueIds && (pt.UniqueId != Guid.Empty) ?
                   pt.UniqueId :
                   GetPredictableMemberTypePropertyTypeUniqueId(pt.Alias, contentType);
        }

        protected override Guid AssignTabUniqueId(CmsPropertyTypeGroup tab, CmsContentType contentType)
        {
            // The tab Guid is nullable, so both null and empty fall back to the computed value.
            return UmbracoCompatibilityHelper.MemberTypePropertyGroupsHaveUniqueIds && (tab.UniqueId != null && tab.UniqueId != Guid.Empty) ?
                   tab.UniqueId.Value :
                   GetPredictableMemberTypePropertyTypeGroupUniqueId(tab.Text, contentType);
        }

        private Guid GetPredictableMemberTypePropertyTypeUniqueId(string alias, CmsContentType contentType)
        {
            // get a string of the alias + the contenttype unique ID or alias + the content type nodeobject type

            // this depends on if using unique properties or assigning property types as unique
            var str = alias +
                (UmbracoCompatibilityHelper.TransferContentTypesByUniqueIds ?
                    contentType.UmbracoNode.UniqueId.ToString() :
                    contentType.Alias) +
                contentType.UmbracoNode.NodeObjectType;

            // calculate generate
            return str.ToGuid();
        }

        /// <summary>
        /// Uses the same recipe as the property version, with the tab text in place of the alias.
        /// </summary>
        private Guid GetPredictableMemberTypePropertyTypeGroupUniqueId(string alias, CmsContentType contentType)
        {
            // get a string of the group name + the contenttype unique ID or group name + the content type nodeobject type

            // this depends on if using unique properties or assigning property types as unique
            var str = alias +
                (UmbracoCompatibilityHelper.TransferContentTypesByUniqueIds ?
                    contentType.UmbracoNode.UniqueId.ToString() :
                    contentType.Alias) +
                contentType.UmbracoNode.NodeObjectType;

            // calculate generate
            return str.ToGuid();
        }
    }
}
