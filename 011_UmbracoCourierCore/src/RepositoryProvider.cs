/*
 * An abstract base for repositories that store and serve items and their resources. Sessions,
 * revisions, comparison, hashing, events and transfers are all left to subclasses. SessionKey is
 * read from ExecutionContext, so a context must be assigned before it is used. The defaults report
 * a successful connection with an empty error message, no revisions, no folders and HasFolders
 * false. The three-argument resource overloads forward with a null revision alias.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Interfaces;

namespace Umbraco.Courier.Core
{
    public abstract class RepositoryProvider : 
        ProviderBase, 
        IExtractionTarget,
        IDisposable,
        IPackagingTarget
    {
        public event EventHandler<RevisionFileEventArgs> RevisionItemCommitted;
        public event EventHandler<RevisionFileEventArgs> RevisionResourceCommitted;
        
        /// <summary>
        /// C# lets only the declaring class invoke an event, so these protected methods are the way
        /// subclasses raise RevisionItemCommitted and RevisionResourceCommitted.
        /// </summary>
        protected void OnRevisionItemCommitted(RevisionFileEventArgs e)
        {
            RevisionItemCommitted.Raise(this, e);
        }

        protected void OnRevisionResourceCommitted(RevisionFileEventArgs e)
        {
            RevisionResourceCommitted.Raise(this, e);
        }

        public string SessionKey
        {
            get
            {
                // The explicit check turns a missing context into an error that names the likely
                // cause, rather than a bare null dereference.
                if (ExecutionContext == null)
                    throw new NullReferenceException("The ExecutionContext is null, perhaps you have resolved this provider from an obsolete method on RepositoryProviderCollection that doesn't specify an ExecutionContext?");
                return ExecutionContext.UniqueId;
            }
        }


        public virtual bool Connect(out string errorMsg)
		{
			// The out parameter must be assigned on every path. This default succeeds with an
			// empty message, so a subclass that needs a real connection check overrides it.
			errorMsg = string.Empty;
			return true;
		}

        public abstract void CommitRevision(Revision revision);

        public abstract Revision GetRevision(string alias);
        
        public virtual string[] GetAvailableRevisions()
        {
            // This returns a new empty array rather than null, so callers can enumerate it without
            // a null check.
            return new string[0];
        }

        public virtual bool HasFolders { get { return false; } }

        [Obsolete("This doesn't do anything! it literally just returns an empty string list")]
        public string[] GetAvailableFolders(string folder = null)
        {
            return new string[0];
        }

        [Obsolete("This doesn't do anything and will be removed in future versions")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void Clear(string revisionAlias)
        {
            
        }

        public abstract void LoadSettings(XmlNode settingsXml);

        /// <summary>
        /// Disposal is left abstract, so each subclass decides what to release when the IDisposable
        /// contract is met.
        /// </summary>
        public abstract void Dispose();

        public abstract bool Exists(ItemIdentifier itemId);

        public abstract Item Package(ItemIdentifier itemId);

        public abstract ItemWithHash PackageAndHash(ItemIdentifier itemId);

        public abstract string SaveItem(Item item, string providerDirectory, string revisionAlias);

        /// <summary>
        /// Gets the resource contents.
        /// </summary>
        public abstract byte[] GetResourceContents(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias);
        /// <summary>
        /// Indicates whether data exists for the resource.
        /// </summary>
        public abstract bool HasResourceData(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias);
        /// <summary>
        /// Reads the live site (no revision alias).
        /// </summary>
        public virtual byte[] GetResourceContents(ItemIdentifier itemId, Type itemType, Resource resource)
        {
            // A null revisionAlias is passed through, so implementations of the four-argument
            // methods must accept null.
            return GetResourceContents(itemId, itemType, resource, null);
        }
        public virtual bool HasResourceData(ItemIdentifier itemId, Type itemType, Resource resource)
        {
            // This mirrors the GetResourceContents overload above, forwarding a null
            // revisionAlias.
            return HasResourceData(itemId, itemType, resource, null);
        }
        /// <summary>
        /// Saves the resource contents.
        /// </summary>
        public abstract string SaveResourceContents(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias);

        public abstract SystemItem[] GetChildren(ItemIdentifier itemID);

        public abstract SystemItem[] GetRootItems(Guid providerID);

        public abstract RepositoryActionResponse ExtractItem(Item item, bool overWrite);

    	public abstract RepositoryActionResponse PostProcess(Item item, bool overWrite);

    	public abstract bool TransferResource(ResourceTransfer resource);

    	public abstract bool TransferResources(ResourceTransfer[] resources);

        public abstract void ExecuteEvent(string eventAlias, ItemIdentifier itemId, SerializableDictionary<string, string> parameters);

        public abstract void ExecuteQueue(string queue);

        public abstract bool HasOpenSession();

        public abstract List<ItemConflict> Compare(Item item);

        public abstract string Hash(ItemIdentifier itemId);

        public abstract string Hash(Resource resourcePath);

        public abstract void OpenSession(string sessionKey);
    
        public abstract void CloseSession(string sessionKey);

        public abstract void Commit(string sessionKey);

        public abstract void Rollback(string sessionKey);


    }
}
