/*
 * Transfers public access rules for documents in one of two modes, chosen on each call by
 * UmbracoCompatibilityHelper.UsesAccessRulesInDatabase. In database mode each PublicAccessEntry is
 * its own item: packing adds dependencies on its login, no-access and protected documents and on
 * member groups named by MemberRole rules, and extraction persists the entry. In file mode the
 * whole app_data/access.config file is one item with the ID "access.config". Packing that item
 * reads the XML into an AccessConfig and turns node IDs into GUIDs and member group IDs into names
 * so they hold on another installation. Extraction reverses those conversions, queues a
 * cache-clear event carrying the XML, and overwrites the file under a static write lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Serialization;
using Umbraco.Courier.Persistence;
using Umbraco.Courier.ItemProviders.ItemProviders.Entities;

namespace Umbraco.Courier.ItemProviders
{
    /// <summary>
    /// The Access Provider.
    /// </summary>
    public class AccessProvider : ItemProvider
    {
        /// <summary>
        /// HandlePack compares each rule's RuleType with this value; only matching rules produce
        /// member group dependencies.
        /// </summary>
        private const string MemberRole = "MemberRole";
        private const string MemberUsername = "MemberUsername";
        /// <summary>
        /// Built once in the constructor from the AppDomain base directory; HandlePack reads this
        /// file and HandleExtract replaces it.
        /// </summary>
        private readonly string _accessXmlFilePath;
        /// <summary>
        /// Static, so writes to the config file from every AccessProvider instance in the AppDomain
        /// are serialized through one lock.
        /// </summary>
        private static readonly ReaderWriterLockSlim Locker = new ReaderWriterLockSlim();

        public AccessProvider()
        {
            this.Name = "Access";
            this.Description = "Transfers public access information related to documents";
            this.Id = ItemProviderIds.accessItemProviderGuid;
            this.ExtractionDirectory = "access";
            this._accessXmlFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_data", "access.config");
        }

        /// <summary>
        /// Gets all of the available items for this item provider
        /// </summary>
        /// <returns>A complete list of all available items. An empty collection if no items are available</returns>
        public override List<SystemItem> AvailableSystemItems()
        {
            // Database mode lists one item per stored access entry.
            if (UmbracoCompatibilityHelper.UsesAccessRulesInDatabase)
            {
                return this.DatabasePersistence.AvailableItems<PublicAccessEntry>();
            }
            // File mode always reports exactly one item, "access.config", whether or not the file
            // exists or holds any pages.
            return new List<SystemItem> { new SystemItem { ItemId = this.ExecutionContext.CreateId("access.config", ItemProviderIds.accessItemProviderGuid) } };
        }

        /// <summary>
        /// Gets all of the available items for this item provider, filtered by a parent item
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public override List<SystemItem> AvailableSystemItems(ItemIdentifier itemId)
        {
            if (UmbracoCompatibilityHelper.UsesAccessRulesInDatabase)
            {
                return this.DatabasePersistence.AvailableItems<PublicAccessEntry>(itemId);
            }
            // In file mode the parent filter has no effect; the same single item is returned.
            return new List<SystemItem> { new SystemItem { ItemId = this.ExecutionContext.CreateId("access.config", ItemProviderIds.accessItemProviderGuid) } };
        }

        /// <summary>
        /// Deserializes an item from its serialized bytes.
        /// </summary>
        /// <param name="id">The ID of the item to deserialize</param>
        /// <returns></returns>
        [Obsolete("Use the HandleDeserialize method with a stream instead")]
        public override Item HandleDeserialize(ItemIdentifier id, byte[] byteArray)
        {
            // An item whose ID is "access.config" is always read as the file-based Access type,
            // even when this installation keeps rules in the database.
            if (UmbracoCompatibilityHelper.UsesAccessRulesInDatabase && id.Id != "access.config")
            {
                return Serializer.Deserialize<PublicAccessEntry>(byteArray);
            }
            return Serializer.Deserialize<Access>(byteArray);
        }

        /// <summary>
        /// Same dispatch as the byte-array overload, reading from a stream.
        /// </summary>
        public override Item HandleDeserialize(ItemIdentifier id, Stream stream)
        {
            if (UmbracoCompatibilityHelper.UsesAccessRulesInDatabase && id.Id != "access.config")
            {
                return Serializer.Deserialize<PublicAccessEntry>(stream);
            }

            return Serializer.Deserialize<Access>(stream);
        }

        /// <summary>
        /// This method attempts to save all of the data contained within each item into the installation-specific data store
        /// </summary>
        /// <param name="item">The item to be saved</param>
        /// <returns>The extracted item</returns>
        public override Item HandleExtract(Item item)
        {
            if (UmbracoCompatibilityHelper.UsesAccessRulesInDatabase)
            {
                // Items of any other type are passed back unchanged and nothing is persisted.
                var entity = item as PublicAccessEntry;
                if (entity == null)
                {
                    return item;
                }

                // The entry passed in is returned, not the value PersistItem returns.
                this.DatabasePersistence.PersistItem<PublicAccessEntry>(entity);
                return entity;
            }

            var access = item as Access;
            if (access == null)
            {
                return item;
            }

            // With no config there is nothing to write, so the existing file is left as it is.
            if (access.AccessConfig == null)
            {
                return access;
            }

            // Update item IDs for any pages
            foreach (var accessConfigPage in access.AccessConfig.Pages)
            {
                // Reverses the packing step: document GUIDs become this installation's node IDs
                // for the page, its login page and its no-rights page.
                accessConfigPage.Id = Dependencies.ConvertIdentifier(accessConfigPage.Id, IdentifierReplaceDirection.FromGuidToNodeId, this.ExecutionContext);
                accessConfigPage.LoginPage = Dependencies.ConvertIdentifier(accessConfigPage.LoginPage, IdentifierReplaceDirection.FromGuidToNodeId, this.ExecutionContext);
                accessConfigPage.NoRightsPage = Dependencies.ConvertIdentifier(accessConfigPage.NoRightsPage, IdentifierReplaceDirection.FromGuidToNodeId, this.ExecutionContext);

                foreach (var group in accessConfigPage.Groups)
                {
                    // Member group names sent in the package are resolved back to local member
                    // group node IDs.
                    group.GroupAlias = Dependencies.ConvertIdentifier(group.GroupAlias, UmbracoNodeObjectTypeIds.MemberGroup, IdentifierReplaceDirection.FromNameToNodeId, this.ExecutionContext);
                }
            }

            XmlDocument xml;
            using (var stream = new MemoryStream())
            {
                // Write the config to a stream
                var nsSerializer = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, string.Empty) });
                // The empty namespace pair passed to Serialize keeps the default xsi/xsd namespace
                // attributes off the root element.
                var xmlSerializer = new XmlSerializer(typeof(AccessConfig));
                xmlSerializer.Serialize(stream, access.AccessConfig, nsSerializer);

                // Reset position to read it back from
                stream.Position = 0;

                // Read the string into an XML document
                var xmlReader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true });
                // Whitespace is dropped while loading, so the saved file and the cache payload
                // hold no whitespace-only nodes.
                using (xmlReader)
                {
                    xml = new XmlDocument();
                    xml.Load(xmlReader);
                }
            }

            // Update the access cache
            if (access.AccessConfig.Pages.Any())
            {
                // The cache-clear event is queued only when there is at least one page, and its
                // payload is the complete XML as a string.
                var xmlString = CopyXmlToString(xml);
                this.ExecutionContext.QueueEvent("ClearPublicAccessCache", item.ItemId,
                    new SerializableDictionary<string, string> { { "xml", xmlString } }, EventManagerSystemQueues.JobScheduler);
            }

            // Save the doc
            try
            {
                // The lock is taken inside the try, so the finally always releases it once the
                // file write ends or fails.
                Locker.EnterWriteLock();
                // FileMode.Create truncates any existing file, so after extraction the file holds
                // only the transferred config.
                using (var configStream = System.IO.File.Open(this._accessXmlFilePath, FileMode.Create))
                {
                    xml.Save(configStream);
                    configStream.Close();
                }
            }
            finally
            {
                Locker.ExitWriteLock();
            }

            return access;
        }

        public override Item HandlePack(ItemIdentifier id)
        {
            // In database mode a missing entry gives null, and the entry is packed with its
            // dependencies.
            if (UmbracoCompatibilityHelper.UsesAccessRulesInDatabase)
            {
                var item = this.DatabasePersistence.RetrieveItem<PublicAccessEntry>(id);
                if (item == null)
                {
                    return null;
                }

                // Set dependencies on document pages involved
                item.Dependencies.Add(new Dependency(this.ExecutionContext.CreateId(item.LoginNodeId.ToString(), ItemProviderIds.documentItemProviderGuid))
                {
                    // All three document dependencies carry the same IsChild and ForceHashCheck
                    // flags.
                    IsChild = true,
                    ForceHashCheck = true
                });

                item.Dependencies.Add(new Dependency(this.ExecutionContext.CreateId(item.NoAccessNodeId.ToString(), ItemProviderIds.documentItemProviderGuid))
                {
                    IsChild = true,
                    ForceHashCheck = true
                });

                item.Dependencies.Add(new Dependency(this.ExecutionContext.CreateId(item.ProtectedNodeId.ToString(), ItemProviderIds.documentItemProviderGuid))
                {
                    IsChild = true,
                    ForceHashCheck = true
                });

                // Add dependencies on member groups
                foreach (var rule in item.Rules)
                {
                    // Rules of any other type add no dependency.
                    if (rule.RuleType != MemberRole)
                    {
                        continue;
                    }

                    // The rule's value is converted from a member group node ID to a name only to
                    // build the dependency ID; the rule itself keeps its original value.
                    var memberGroupName = Dependencies.ConvertIdentifier(rule.RuleValue, UmbracoNodeObjectTypeIds.MemberGroup,
                        IdentifierReplaceDirection.FromNodeIdToName, this.ExecutionContext);
                    item.Dependencies.Add(this.ExecutionContext.CreateId(memberGroupName, ItemProviderIds.memberGroupItemProviderGuid));
                }

                return item;
            }

            // The item is named after its ID, which in file mode is "access.config".
            var access = new Access { ItemId = id, Name = id.Id };

            // Load from access.config, which may not exist, so make sure this doesnt fail
            var xml = new XmlDocument();
            // When the file is missing, an empty access root is loaded instead, so the item packs
            // with no pages rather than failing.
            if (System.IO.File.Exists(this._accessXmlFilePath))
            {
                xml.Load(this._accessXmlFilePath);
            }
            else
            {
                xml.LoadXml("<access/>");
            }

            var xmlReader = new XmlNodeReader(xml);
            using (xmlReader)
            {
                var xmlSerializer = new XmlSerializer(typeof(AccessConfig));
                xmlReader.MoveToContent();
                // The root name is matched case-insensitively; any other root element leaves
                // AccessConfig null, and the item is packed without dependencies.
                if (xmlReader.Name.Equals("access", StringComparison.InvariantCultureIgnoreCase))
                {
                    var config = (AccessConfig)xmlSerializer.Deserialize(xmlReader);
                    if (config != null)
                    {
                        access.AccessConfig = config;
                    }
                }
            }

            // Turn document paths into GUIDs now for transportability
            if (access.AccessConfig != null && access.AccessConfig.Pages != null)
            {
                foreach (var accessConfigPage in access.AccessConfig.Pages)
                {
                    // Add document dependencies
                    accessConfigPage.Id = Dependencies.ConvertIdentifier(accessConfigPage.Id, IdentifierReplaceDirection.FromNodeIdToGuid, this.ExecutionContext);
                    // Login and no-rights pages are converted the same way as the protected page,
                    // so all three travel as GUIDs.
                    accessConfigPage.LoginPage = Dependencies.ConvertIdentifier(accessConfigPage.LoginPage, IdentifierReplaceDirection.FromNodeIdToGuid, this.ExecutionContext);
                    accessConfigPage.NoRightsPage = Dependencies.ConvertIdentifier(accessConfigPage.NoRightsPage, IdentifierReplaceDirection.FromNodeIdToGuid, this.ExecutionContext);

                    // Dependencies are built from the converted GUID values, so the referenced
                    // documents are packed alongside.
                    access.Dependencies.Add(this.ExecutionContext.CreateId(accessConfigPage.Id, ItemProviderIds.documentItemProviderGuid));
                    access.Dependencies.Add(this.ExecutionContext.CreateId(accessConfigPage.LoginPage, ItemProviderIds.documentItemProviderGuid));
                    access.Dependencies.Add(this.ExecutionContext.CreateId(accessConfigPage.NoRightsPage, ItemProviderIds.documentItemProviderGuid));

                    // Add member group dependencies
                    foreach (var group in accessConfigPage.Groups)
                    {
                        // Member group IDs are rewritten as names in the packed config, and the
                        // same names are used for the member group dependencies.
                        group.GroupAlias = Dependencies.ConvertIdentifier(group.GroupAlias, UmbracoNodeObjectTypeIds.MemberGroup,
                            IdentifierReplaceDirection.FromNodeIdToName, this.ExecutionContext);
                        access.Dependencies.Add(this.ExecutionContext.CreateId(group.GroupAlias, ItemProviderIds.memberGroupItemProviderGuid));
                    }
                }
            }

            return access;
        }

        public override Item HandlePostProcess(Item item)
        {
            // A direct cast, so this step expects a PublicAccessEntry and throws for any other
            // item type.
            var entity = (PublicAccessEntry)item;
            entity = this.DatabasePersistence.PersistItem<PublicAccessEntry>(entity);
            return entity;
        }

        /// <summary>
        /// Writes the document through an XmlWriter with default settings into a StringWriter, so
        /// the result starts with an XML declaration naming the writer's UTF-16 encoding.
        /// </summary>
        private string CopyXmlToString(XmlDocument xml)
        {
            using (var xmlWriter = new StringWriter())
            using (var writer = XmlWriter.Create(xmlWriter))
            {
                xml.WriteTo(writer);
                // The XmlWriter buffers, so it must be flushed before the StringWriter's builder
                // holds the full text.
                writer.Flush();

                return xmlWriter.GetStringBuilder().ToString();
            }
        }
    }
}
