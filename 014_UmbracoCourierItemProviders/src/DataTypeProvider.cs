using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Persistence;
using Umbraco.Courier.ItemProviders.ItemProviders.Entities;

namespace Umbraco.Courier.ItemProviders {
    /// <summary>
    /// The DataTypePack transfers datatypes and specifies dependencies on their parent folders where appropriate.
    /// </summary>
    public class DataTypeProvider : GenericItemProvider<DataType>
    {
        /// <summary>
        /// Constructor - provides some default details
        /// </summary>
        public DataTypeProvider()
        {
            Name = "Datatypes";
            Description = "Takes a datatype guid as the item ID";
            this.Id = ItemProviderIds.dataTypeItemProviderGuid;
            this.ExtractionDirectory = "datatypes";
            // Runs before providers with higher Index values, and after data type containers at
            // -100.
            this.Index = -90;
        	this.ProviderIcon = "icon-autofill";
        }

        /// <summary>
        /// Persists the data type to the database
        /// </summary>
        /// <param name="item">The item to be persisted</param>
        /// <returns></returns>
        public override DataType HandleItemExtract(DataType item)
        {
            return this.PersistDataType(item);
        }

        /// <summary>
        /// Packages the specified DataType for transfer by including all of its dependencies in the patch file
        /// </summary>
        /// <param name="id">The ID of the item to return</param>
        /// <returns>A populated DataTypePack class</returns>
        public override DataType HandleItemPack(ItemIdentifier id)
        {
            var item = this.DatabasePersistence.RetrieveItem<DataType>(id);
            if (item != null)
            {
                // Root datatype folder
                if (item.ParentContainerId != null && item.ParentContainerId.Value != Guid.Empty)
                {
                    // The folder dependency makes sure the folder exists before the data type is
                    // saved. The root folder, an empty GUID, is skipped.
                    item.Dependencies.Add(new Dependency
                    {
                        ItemId = this.ExecutionContext.CreateId(item.ParentContainerId.ToString(), ItemProviderIds.dataTypeContainerItemProviderGuid),
                        Name = "Parent folder: " + item.ParentContainerId
                    });
                }
            }

            return item;
        }

        /// <summary>
        /// Persists the data type to the database
        /// </summary>
        /// <param name="item">The item to be persisted</param>
        /// <returns></returns>
        public override DataType HandleItemPostProcess(DataType item)
        {
            return this.PersistDataType(item);
        }

        private DataType PersistDataType(DataType item)
        {
            DataType databaseDatatype = item;
            databaseDatatype = this.DatabasePersistence.PersistItem<DataType>(databaseDatatype);

            // The cache is cleared only once the whole deployment completes, not after each item.
            this.ExecutionContext.QueueEvent("ClearDataTypeCache", item.ItemId, null, EventManagerSystemQueues.DeploymentComplete);

            return databaseDatatype;
        }
    }
}
