using System;
using System.Linq;

using NHibernate;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    public abstract partial class DocumentItem<T> : ContentItemPersister<T> where T : Document, new()
    {
        protected abstract override DocumentHelper DocumentHelper { get; }

        protected override Guid ContentItemProviderId
        {
            get { return ItemProviderIds.documentItemProviderGuid; }
        }

        protected override string SystemItemDescription
        {
            get { return "Document"; }
        }

        protected override string SystemItemIcon
        {
            get { return "icon-document"; }
        }

        /// <summary>
        /// Draft means the saved version is neither the live one nor a new published or unpublished
        /// state.
        /// </summary>
        private enum CurrentPublishState { Published, Unpublished, Draft }

        private CurrentPublishState GetPublishedState(T currentDoc, CmsDocument workingVersion,
            CmsDocument publishedVersion)
        {
            // A published item that is not a draft, or a published item with no published version
            // stored yet, always counts as published.
            if ((currentDoc.Published && !currentDoc.Draft) || (currentDoc.Published && publishedVersion == null))
                return CurrentPublishState.Published;

            // Only when another version is live does the working version's own flag decide between
            // published and unpublished.
            if (publishedVersion != null && publishedVersion != workingVersion)
            {
                if (workingVersion.Published)
                {
                    return CurrentPublishState.Published;
                }
                if (!workingVersion.Published && !currentDoc.Draft)
                {
                    return CurrentPublishState.Unpublished;
                }
            }

            return CurrentPublishState.Draft;
        }

        private bool SetLatestAndPublishedVersion(CmsDocument document, CurrentPublishState publishedState,
            CmsDocument[] allFlaggedVersions)
        {
            //because we're using 1 property to identify all versions (uniqueid) we don't need to do any special 'update' to 
            //existing version. we can simply insert the new version as a new record.
            bool bNewVersion = false;
            ISession nhSession = GetCurrentSession();
            document.Newest = true;
            if (publishedState == CurrentPublishState.Published)
            {
                document.Published = true;
            }

            // The live version is looked up only for drafts; for the other states every older
            // version loses its published flag anyway.
            CmsDocument currentPublishedVersion = publishedState != CurrentPublishState.Draft
                ? null
                : allFlaggedVersions.OrderByDescending(x => x.ContentVersion.Id).FirstOrDefault(x => x.Published == true);

            // Every other flagged version stops being newest, so only the given document is left
            // as newest.
            foreach (var flaggedVersion in allFlaggedVersions.Where(x => x.VersionId != document.VersionId))
            {
                bNewVersion = true;
                flaggedVersion.Newest = false;
                //if we've saved a published version as the latest one then we need to flag the older one(s) as not published
                if (publishedState == CurrentPublishState.Published || publishedState == CurrentPublishState.Unpublished)
                {
                    flaggedVersion.Published = false;
                }
                //illuminate the published flags of previous drafts.
                else if (publishedState == CurrentPublishState.Draft &&
                    currentPublishedVersion != null &&
                    flaggedVersion.VersionId != currentPublishedVersion.VersionId)
                {
                    flaggedVersion.Published = false;
                }
                nhSession.Update(flaggedVersion);
            }
            // True once any other flagged version was found and updated.
            return bNewVersion;
        }

        /// <summary>
        /// Returns false only when a published version exists and differs from the latest one; both
        /// missing, or both the same, gives true.
        /// </summary>
        private static bool ShouldCreateNewVersion(CmsDocument publishedDocument, CmsDocument latestDocument, T item)
        {
            //if there is neither a published nor a draft document just create a new one.
            if (publishedDocument == null && latestDocument == null)
                return true;
            //if we see that a version has been published securely since our last attempt to update, create a new version.
            if (publishedDocument != null && publishedDocument != latestDocument)
            {
                return false;
            }
            return true;
        }
    }
}
