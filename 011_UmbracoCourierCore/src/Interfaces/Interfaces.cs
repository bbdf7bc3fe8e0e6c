using System.Collections.Generic;
using System;
using System.ComponentModel;
namespace Umbraco.Courier.Core.Interfaces
{
    /// <summary>
    /// Interface with which all Background tasks must confrom
    /// </summary>

    public interface IBaseTask : IDisposable
    {
        /// <summary>
        /// Code to execute when the background task is run
        /// </summary>
        void Run();

        /// <summary>
        /// Unique id of the current background task
        /// </summary>
        Guid UniqueId { get; }
    }


    /// <summary>
    /// Defines an object which can be extracted/restored to
    /// </summary>
    public interface IExtractionTarget : IDisposable
    {

        /// <summary>
        /// Checks to see if an item exists on the provide
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        bool Exists(ItemIdentifier itemId);


        /// <summary>
        /// Returns the Hash Code for an item
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        string Hash(ItemIdentifier itemId);


        /// <summary>
        /// Returns the Hash Code for a resource
        /// </summary>
        /// <param name="resourcePath"></param>
        /// <returns></returns>
        string Hash(Resource resourcePath);

        /// <summary>
        /// Extracts an item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="overWrite"></param>
        /// <returns></returns>
        RepositoryActionResponse ExtractItem(Item item, bool overWrite);


        /// <summary>
        /// Post processing on an item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="overWrite"></param>
        /// <returns></returns>
        RepositoryActionResponse PostProcess(Item item, bool overWrite);


        /// <summary>
        /// Extracts a resource
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        bool TransferResource(ResourceTransfer resource);

        /// <summary>
        /// Extracts resources
        /// </summary>
        /// <param name="resources"></param>
        /// <returns></returns>
        bool TransferResources(ResourceTransfer[] resources);


        /// <summary>
        /// Executes an event on a provider
        /// </summary>
        /// <param name="eventAlias"></param>
        /// <param name="itemId"></param>
        /// <param name="parameters"></param>
        void ExecuteEvent(string eventAlias, ItemIdentifier itemId, SerializableDictionary<String, String> parameters);


        /// <summary>
        /// Executes a queue on a provider
        /// </summary>
        /// <param name="queue"></param>
        void ExecuteQueue(string queue);


        /// <summary>
        /// Opens a transaction
        /// </summary>
        /// <param name="sessionKey"></param>
        void OpenSession(string sessionKey);


        /// <summary>
        /// Determines if current Extraction Target has an Open session
        /// </summary>
        /// <returns></returns>
        bool HasOpenSession();


        /// <summary>
        /// Closes a transaction
        /// </summary>
        /// <param name="sessionKey"></param>
        void CloseSession(string sessionKey);

        /// <summary>
        /// Commits a transaction
        /// </summary>
        /// <param name="sessionKey"></param>
        void Commit(string sessionKey);

        /// <summary>
        /// Rolls back a transaction
        /// </summary>
        /// <param name="sessionKey"></param>
        void Rollback(string sessionKey);

        /// <summary>
        /// Compares an item against it's server-side counterpart
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        List<ItemConflict> Compare(Item item);
    }


    /// <summary>
    /// Defines an IExtractionTarget that supports multiple items at a time
    /// </summary>
    public interface IExtractionTarget2
    {
        /// <summary>
        /// Gets the hashes for the array of item ids
        /// </summary>
        /// <param name="itemIds"></param>
        /// <returns></returns>
        IDictionary<ItemIdentifier, string> GetHashes(ItemIdentifier[] itemIds);


        /// <summary>
        /// Extract an array of items
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        IDictionary<ItemIdentifier, RepositoryActionResponse> ExtractItems(Item[] items, bool overWrite);


        /// <summary>
        /// Perform post processing on an array of items
        /// </summary>
        /// <param name="items"></param>
        /// <param name="overWrite"></param>
        /// <returns></returns>
        IDictionary<ItemIdentifier, RepositoryActionResponse> PostProcessItems(Item[] items, bool overWrite);

    }


    /// <summary>
    /// Source side of a transfer: items are read and packaged here, while IExtractionTarget
    /// restores them at the target.
    /// </summary>
    public interface IPackagingTarget
    {
        /// <summary>
        /// Packages and item
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        Item Package(ItemIdentifier itemId);

        /// <summary>
        /// Packages an item and returns it and its hash
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        ItemWithHash PackageAndHash(ItemIdentifier itemId);

        /// <summary>
        /// Save an item to the Source Control provider
        /// </summary>
        /// <param name="item"></param>
        /// <param name="providerDirectory"></param>
        /// <param name="revisionAlias"></param>
        /// <returns></returns>
        string SaveItem(Item item, string providerDirectory, string revisionAlias);


        /// <summary>
        /// Returns the Hash Code for an item
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        string Hash(ItemIdentifier itemId);

        /// <summary>
        /// Returns the Hash Code for a resource
        /// </summary>
        /// <param name="resourcePath"></param>
        /// <returns></returns>
        string Hash(Resource resourcePath);

        /// <summary>
        /// Returns the contents of a resource data item
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="itemType"></param>
        /// <param name="resource"></param>
        /// <param name="revisionAlias"></param>
        /// <returns></returns>
        Byte[] GetResourceContents(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias);


        /// <summary>
        /// Lets a caller test for resource data before asking GetResourceContents for the bytes.
        /// </summary>
        bool HasResourceData(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias);


        /// <summary>
        /// Saves a resource to the source control provider
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="itemType"></param>
        /// <param name="resource"></param>
        /// <param name="revisionAlias"></param>
        /// <returns></returns>
        string SaveResourceContents(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias);


        /// <summary>
        /// Gets the children of an item.
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        SystemItem[] GetChildren(ItemIdentifier itemID);


        /// <summary>
        /// Gets the root items of a provider 
        /// </summary>
        /// <param name="providerID"></param>
        /// <returns></returns>
        SystemItem[] GetRootItems(Guid providerID);


        /// <summary>
        /// Opens a Transaction
        /// </summary>
        /// <param name="sessionKey"></param>
        void OpenSession(string sessionKey);


        /// <summary>
        /// Closes a Transaction
        /// </summary>
        /// <param name="sessionKey"></param>
        void CloseSession(string sessionKey);


        /// <summary>
        /// Commits a Transaction
        /// </summary>
        /// <param name="sessionKey"></param>
        void Commit(string sessionKey);


        /// <summary>
        /// Rollsback a Transaction
        /// </summary>
        /// <param name="sessionKey"></param>
        void Rollback(string sessionKey);


        /// <summary>
        /// Clears all items in a revision
        /// </summary>
        /// <param name="revisionAlias"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This doesn't do anything and will be removed in future versions")]
        void Clear(string revisionAlias);

    }

    /// <summary>
    /// Defined an IPackagingTarget that supports multiple items at a time
    /// </summary>
    public interface IPackagingTarget2
    {

        /// <summary>
        /// Returns the hashes for an array of item ids
        /// </summary>
        /// <param name="itemIds"></param>
        /// <returns></returns>
        IDictionary<ItemIdentifier, string> GetHashes(ItemIdentifier[] itemIds);


        /// <summary>
        /// Packages up a collection of items
        /// </summary>
        /// <param name="itemIds"></param>
        /// <returns></returns>
        Item[] Package(ItemIdentifier[] itemIds);

        /// <summary>
        /// Gets all children and all of their children
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        SystemItem[] GetDescendants(ItemIdentifier itemId);

    }


    /// <summary>
    /// Interface for a core task in Courier
    /// </summary>
    public interface IRevisionTask : IBaseTask
    {
        /// <summary>
        /// Alias of the revision the task is running against
        /// </summary>
        string RevisionAlias { get; set; }


        /// <summary>
        /// TimeStamp of the revision the task is running against
        /// </summary>
        DateTime TimeStamp { get; set; }

        /// <summary>
        /// TheTotal number of items in the revision
        /// </summary>
        int TotalRevisionItems { get; set; }

        /// <summary>
        /// Number of task processed in the revision
        /// </summary>
        int CompletedRevisionItems { get; set; }


        /// <summary>
        /// Current activity being processed by the task
        /// </summary>
        string CurrentActivity { get; set; }

        /// <summary>
        /// Indicates whether the task can be queued
        /// </summary>
        /// <remarks>If true the task will bypass the task queue</remarks>
        bool ByPassQueue { get; set; }

        /// <summary>
        /// Unique Id of the current task
        /// </summary>
        new Guid UniqueId { get; set; }

        /// <summary>
        /// Task Description saved in the task log
        /// </summary>
        string TaskDescription { get; set; }

        /// <summary>
        /// Cancels the current running task
        /// </summary>
        void Cancel();

        /// <summary>
        /// The timestamp of when the task was completed for the given revision
        /// </summary>
        /// <remarks>DateTime needs to be able to support null types</remarks>
        DateTime Completed { get; }

    }

    /// <summary>
    /// Interface for a core task in Courier
    /// </summary>
    public interface IRevisionTaskExtended : IRevisionTask
    {
        /// <summary>
        /// Description text prepared for display, kept apart from the raw TaskDescription stored in
        /// the task log.
        /// </summary>
        string FormattedTaskDescription { get; }


        /// <summary>
        /// When true, callers should show TaskDescription as it stands instead of the formatted
        /// text.
        /// </summary>
        bool DisableFormattedTaskDescription { get; set; }
    }

}
