/*
 * Lists document types as SystemItem entries for browsing, using the NHibernateProvider's current
 * session. A null identifier fetches every type through the helper overload that takes no alias.
 * Otherwise the identifier's Id is passed as an alias to the alias overload. Each entry is keyed
 * by its type's alias, so that alias can later be passed back in to expand the entry.
 */
using System.Collections.Generic;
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

namespace Umbraco.Courier.Persistence.V4.NHibernate.Persisters
{
    /// <summary>
    /// The ItemCrud attribute pairs this class with DocumentType and NHibernateProvider.
    /// </summary>
    [ItemCrud(typeof(DocumentType), typeof(NHibernateProvider))]
    public class DocumentyTypeItem : ItemCrud
    {

        public override List<SystemItem> AvailableItems<T>(ItemIdentifier itemId)
        {

            List<CmsContentType> allDocTypes = new List<CmsContentType>();

            var session = NHibernateProvider.GetCurrentSession();

            if (itemId == null)
            {
                allDocTypes = DocumentTypeHelper.GetAllDocumentTypes(session);
            }
            else
            {
                allDocTypes = DocumentTypeHelper.GetAllDocumentTypes(itemId.Id, session);
            }

            List<SystemItem> result = new List<SystemItem>();
            foreach (CmsContentType type in allDocTypes)
            {
                SystemItem s = new SystemItem();
                s.ItemId = new ItemIdentifier(type.Alias, ProviderIDCollection.documentTypeItemProviderGuid);
                s.Name = type.UmbracoNode.Text;
                s.Description = type.Description;
                s.Icon = "settingDataType.gif";
                // Runs one extra helper query per listed type. It uses the same alias overload as
                // the expand path, so HasChildren is true when expanding this entry would list
                // something.
                s.HasChildren = DocumentTypeHelper.GetAllDocumentTypes(type.Alias, session)
                                        .Count() > 0;
                result.Add(s);
            }
            return result;

        }
    }
}
