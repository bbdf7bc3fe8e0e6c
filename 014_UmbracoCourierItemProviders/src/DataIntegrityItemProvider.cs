/*
 * Provider that turns the database's duplicate property data into one comparable item. HandlePack
 * queries the data, and AvailableSystemItems names the single system item, "InvalidDataCount",
 * under this provider's id. Deserialize and extract steps only rebuild or pass through that item
 * and never touch the data itself.
 */
using System;
using System.Collections.Generic;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence;
using System.IO;

namespace Umbraco.Courier.ItemProviders
{
    public class DataIntegrityItemProvider : ItemProvider
    {
        public DataIntegrityItemProvider()
        {
            this.Name = "DataIntegrity";
            this.Description = "Used only to compare make sure the target or source doesn't have duplicates in the cmsPropertyData table (duplicate is: contentNodeId + versionId + propertyTypeId is not unique)";
            this.ExtractionDirectory = "dataintegrity";
            this.Id = ItemProviderIds.DataIntegrityProviderGuid;
        }

        [Obsolete("Use the HandleDeserialize method with a stream instead")]
        public override Item HandleDeserialize(ItemIdentifier id, byte[] byteArray)
        {
            // Only the name and id are restored, so InvalidDataItems stays at its default of 0 and
            // the hash is "0".
            return new DataIntegrityItem { Name = id.Id,ItemId = id};
        }

        public override Item HandleDeserialize(ItemIdentifier id, Stream stream)
        {
            // Same as the byte-array overload: the rebuilt item keeps only name and id, and its
            // count stays 0.
            return new DataIntegrityItem { Name = id.Id, ItemId = id };
        }

        public override Item HandleExtract(Item item)
        {
            //as this is a manually created dependency I would assume it just returns the item itself.
            return item;
        }

        /// <summary>
        /// Each row returned is one contentNodeId, versionId and propertyTypeId combination that
        /// occurs more than once among document and media nodes. For example, one combination
        /// stored three times and another stored twice give 2 rows, not 5.
        /// </summary>
        public override Item HandlePack(ItemIdentifier id)
        {
            //using a hardcoded query because constants on the UmbracoNodeObjectType enum isnt accessible
            var query = string.Format("SELECT contentNodeId FROM cmsPropertyData WHERE contentNodeId " +
                                    "IN (SELECT Id FROM umbracoNode WHERE nodeObjectType = '{0}' " +
                                    "OR nodeObjectType = '{1}') " +
                                    "GROUP BY contentNodeId, versionId, propertyTypeId HAVING COUNT(*) > 1 ", UmbracoNodeObjectTypeIds.Document, UmbracoNodeObjectTypeIds.Media);
            var invalidData =  DatabasePersistence.Query<int>(query);
            // A null query result counts as 0 invalid rows.
            var count = invalidData == null ? 0 : invalidData.Count;

            return new DataIntegrityItem("InvalidDataCount", count);

        }

        /// <summary>
        /// Returns the system item that carries the count of invalid property data rows.
        /// </summary>
        public override List<SystemItem> AvailableSystemItems()
        {
            var list = new List<SystemItem>();
            // The name matches the one HandlePack uses, so packing this system item reports the
            // same count.
            list.Add(new SystemItem { Name = "InvalidDataCount", ItemId = ExecutionContext.CreateId("InvalidDataCount", ItemProviderIds.DataIntegrityProviderGuid) });
            return list;
        }
    }
}
