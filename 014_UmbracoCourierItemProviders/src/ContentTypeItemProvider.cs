/*
 * Packs content types that support compositions, such as document and media types, together with
 * everything they reference. HandleItemPack reads the record, then adds dependencies on dictionary
 * items for '#'-prefixed property names, descriptions and tab texts, on data types not listed in
 * the ignoredDataTypes setting, on the parent folder, on master and composition types, and, when
 * the provider setting allows it, on allowed child types. Master, composition and child types are
 * referenced either through their resolved record ID or by their stored value, depending on
 * TransferContentTypesByUniqueIds. Extraction and post-processing both persist the item.
 * Subclasses supply the setting key and the dependency name prefixes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Persistence;
using Umbraco.Courier.ItemProviders.ItemProviders.Entities;

namespace Umbraco.Courier.ItemProviders
{
    /// <summary>
    /// Provider for items implementing <see cref="ContentTypeCompositionBase"/>, such as doc types and media types.
    /// </summary>
    public abstract class ContentTypeItemProvider<T> : GenericItemProvider<T>
        where T : ContentTypeCompositionBase
    {
        /// <summary>
        /// Gets the DB record for an item and all the IDs of referenced items, so that they may be included when packing.
        /// </summary>
        /// <param name="id">The DB record for an item.</param>
        /// <returns></returns>
        public override T HandleItemPack(ItemIdentifier id)
        {
            // Provider settings drive both whether child types are included and which data types
            // are skipped.
            Dictionary<string, string> settings = this.ExecutionContext.SettingsManager.GetItemProviderConfigurationKeys(this);

            // Children are included only when the key exists and its value is not "false" in any
            // casing: a missing key gives false, "False" gives false, and "true" or "yes" gives
            // true.
            var includeChildren = !settings.Keys.Contains(this.IncludeContentTypesSettingsKey) || settings[this.IncludeContentTypesSettingsKey].ToLower() == "false" ? false : true;

            // With no ignore setting the list stays empty, so every property's data type becomes a
            // dependency.
            string[] dataTypesIgnoreList = new string[0];
            if (settings.Keys.Contains("ignoredDataTypes"))
            {
                // Lowercased and split on ';', so "ABC;Def" becomes ["abc", "def"], which is
                // matched against each lowercased DataTypeDefinitionId.
                var ignoreSettings = settings["ignoredDataTypes"].ToLower();
                dataTypesIgnoreList = ignoreSettings.Split(';');
            }

            // Retrieve the document type
            T item = this.DatabasePersistence.RetrieveItem<T>(id);

            // Check the item before proceeding
            if (item == null)
            {
                // A missing record returns null and adds no dependencies.
                return null;
            }

            // Add dictionary item and data type dependencies for properties
            foreach (ContentTypeProperty property in item.Properties)
            {
                // Dictionary dependencies are added before the ignore check, so properties with an
                // ignored data type still pull in their dictionary items.
                this.AddDictionaryDep(property.Name, ref item);
                this.AddDictionaryDep(property.Description, ref item);

                if (dataTypesIgnoreList.Contains(property.DataTypeDefinitionId.ToString().ToLower()))
                {
                    continue;
                }

                // Each data type dependency is hash-checked and named after the definition ID.
                Dependency dep = new Dependency
                {
                    ItemId = this.ExecutionContext.CreateId(property.DataTypeDefinitionId.ToString(), ItemProviderIds.dataTypeItemProviderGuid),
                    Name = "Datatype: " + property.DataTypeDefinitionId,
                    ForceHashCheck = true
                };
                item.Dependencies.Add(dep);
            }

            // Add dictionary item dependencies to tabs
            foreach (Tab tab in item.Tabs)
            {
                // Tab captions can be dictionary keys too.
                this.AddDictionaryDep(tab.Text, ref item);
            }

            // Include dependency on folder
            if (item.ParentContainerId.HasValue && item.ParentContainerId.Value != Guid.Empty)
            {
                // The folder's provider follows the runtime type of the item; any type other than
                // DocumentType or MediaType with a parent folder throws below.
                Guid folderType = item is DocumentType
                    ? ItemProviderIds.documentTypeContainerItemProviderGuid
                    : item is MediaType
                        ? ItemProviderIds.mediaTypeContainerItemProviderGuid
                        : Guid.Empty;

                if (folderType == Guid.Empty)
                {
                    throw new NotSupportedException("Only document type and media type containers are supported for content types.");
                }

                item.Dependencies.Add(new Dependency
                {
                    ItemId = this.ExecutionContext.CreateId(item.ParentContainerId.ToString(), folderType),
                    Name = "Parent folder: " + item.ParentContainerId,
                    ForceHashCheck = true
                });
            }

            // Master content type support
            if (!string.IsNullOrEmpty(item.MasterContentType))
            {
                Dependency dep = new Dependency();
                // In unique-ID mode the stored value is resolved through this provider, and the
                // dependency uses the resolved record's ItemId.Id; otherwise the stored value is
                // used directly.
                if (UmbracoCompatibilityHelper.TransferContentTypesByUniqueIds)
                {
                    // Check/add by unique id
                    var masterDocType = DatabasePersistence.RetrieveItem<T>(this.ExecutionContext.CreateId(item.MasterContentType, this.Id));
                    dep.ItemId = this.ExecutionContext.CreateId(masterDocType.ItemId.Id, this.Id);
                }
                else
                {
                    dep.ItemId = this.ExecutionContext.CreateId(item.MasterContentType, this.Id);
                }

                dep.Name = this.MasterContentTypeNamePrefix + item.MasterContentType;
                dep.ForceHashCheck = true;
                item.Dependencies.Add(dep);
            }

            // Master doc types
            if (item.MasterContentTypes != null && item.MasterContentTypes.Any())
            {
                foreach (var mct in item.MasterContentTypes)
                {
                    Dependency ccDep = null;

                    if (UmbracoCompatibilityHelper.TransferContentTypesByUniqueIds)
                    {
                        // Check/add by unique id
                        // RetrieveItem<T>, so media-type compositions are read as media types.
                        var masterDocType = DatabasePersistence.RetrieveItem<T>(this.ExecutionContext.CreateId(mct, this.Id));
                        // A composition that cannot be resolved here adds no dependency and is
                        // skipped.
                        if (masterDocType != null)
                        {
                            ccDep = new Dependency() { ItemId = this.ExecutionContext.CreateId(masterDocType.ItemId.Id, this.Id) };
                        }
                    }
                    else
                    {
                        ccDep = new Dependency() { ItemId = this.ExecutionContext.CreateId(mct, this.Id) };
                    }

                    if (ccDep != null)
                    {
                        ccDep.Name = this.MasterContentTypeNamePrefix + mct;
                        // Composition dependencies are named with the master prefix plus the
                        // stored value and are hash-checked.
                        ccDep.ForceHashCheck = true;
                        item.Dependencies.Add(ccDep);
                    }
                }
            }

            // AllowedChildContentTypesSupport
            if (includeChildren)
            {
                // Fix the dependents
                foreach (string dependent in item.AllowedChildContentTypes)
                {
                    // Child types follow the same resolve-or-use-directly rule as compositions,
                    // and unresolved children are skipped.
                    Dependency dep = null;
                    if (UmbracoCompatibilityHelper.TransferContentTypesByUniqueIds)
                    {
                        // Check/add by unique id
                        var childDocType = DatabasePersistence.RetrieveItem<T>(this.ExecutionContext.CreateId(dependent, this.Id));
                        if (childDocType != null)
                        {
                            dep = new Dependency() { ItemId = this.ExecutionContext.CreateId(childDocType.ItemId.Id, this.Id) };
                        }
                    }
                    else
                    {
                        dep = new Dependency() { ItemId = this.ExecutionContext.CreateId(dependent, this.Id) };
                    }

                    if (dep != null)
                    {
                        // Child type dependencies carry a name but are not marked ForceHashCheck.
                        dep.Name = this.AllowedContentTypesNamePrefix + dependent;
                        item.Dependencies.Add(dep);
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Adds a dependency for a given dictionary item key.
        /// </summary>
        private void AddDictionaryDep(string key, ref T item)
        {
            // Only values starting with '#' are dictionary keys; null or plain text adds nothing.
            if (key != null && key.StartsWith("#"))
            {
                // Check that the dictionary item exists
                var dictionaryKey = key.TrimStart('#');
                var dictionaryItem = this.DatabasePersistence.RetrieveItem<DictionaryItem>(
                    this.ExecutionContext.CreateId(dictionaryKey, ItemProviderIds.dictionaryItemProviderGuid));

                // A dependency is added only when the dictionary item exists, e.g. "#Welcome" adds
                // "Welcome" only if that key is found.
                if (dictionaryItem != null)
                {
                    item.Dependencies.Add(this.ExecutionContext.CreateId(dictionaryKey, ItemProviderIds.dictionaryItemProviderGuid));
                }
            }
        }

        /// <summary>
        /// Handles the process of extracting the item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override T HandleItemExtract(T item)
        {
            // The persisted item is returned in place of the incoming one.
            item = DatabasePersistence.PersistItem<T>(item);
            return item;
        }

        public override T HandleItemPostProcess(T item)
        {
            // The base post-processing runs first, and then the item is persisted again.
            base.HandleItemPostProcess(item);
            item = DatabasePersistence.PersistItem<T>(item);
            return item;
        }

        #region Abstract Properties

        /// <summary>
        /// Settings key read in HandleItemPack to decide whether allowed child types become
        /// dependencies.
        /// </summary>
        protected abstract string IncludeContentTypesSettingsKey { get; }

        /// <summary>
        /// Prefix for the names of master and composition dependencies.
        /// </summary>
        protected abstract string MasterContentTypeNamePrefix { get; }

        /// <summary>
        /// Prefix for the names of allowed child type dependencies.
        /// </summary>
        protected abstract string AllowedContentTypesNamePrefix { get; }


        #endregion
    }
}
