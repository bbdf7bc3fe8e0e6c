/*
 * Points the inherited document persister at blueprint nodes by replacing the node object type,
 * item provider id, icon and helper, while the "Document" description from DocumentItem stays. The
 * provider's BlueprintHelper is returned where a DocumentHelper is expected. The attribute pairs
 * this persister with the Blueprint item type and NHibernateProvider.
 */
using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using NHibernate;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(Blueprint), typeof(NHibernateProvider))]
    public class BlueprintItemPersister : DocumentItem<Blueprint>
    {
        protected override Guid ContentObjectType
        {
            get { return UmbracoNodeObjectTypeIds.Blueprint; }
        }
        // Blueprints are listed under their own provider (the document provider filters Document nodes).
        protected override Guid ContentItemProviderId
        {
            get { return ItemProviderIds.BlueprintItemProviderGuid; }
        }
        protected override string SystemItemIcon
        {
            get { return "icon-blueprint"; }
        }
        protected override DocumentHelper DocumentHelper
        {
            get { return NhProvider.BlueprintHelper; }
        }
    }
}
