using System;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;
using System.Web.Script.Serialization;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core
{
    public abstract class Item: IItem
    {
        protected Item(ItemIdentifier itemId)
        {
            ItemId = itemId;
        }

        [Obsolete("Use the ctor specifying a ItemIdentifier instead")]
        protected Item(string id, Guid providerId)
        {
            ItemId = new ItemIdentifier(id, providerId);
        }

		protected Item()
		{
		}

        private DependencyCollection _dependencies;

        /// <summary>
        /// Used to track any objects on the item that are required as part of the transfer (i.e. child items or relations etc...)
        /// </summary>
        public virtual DependencyCollection Dependencies
        {
            get
            {
                // Created lazily with this item's id; reading it before ItemId is set binds a null
                // id.
                if (_dependencies == null) _dependencies = new DependencyCollection(ItemId);
                return _dependencies;
            }
            set { _dependencies = value; }
        }

        private ItemType _itemType;

        [HashIgnore]
        public virtual ItemIdentifier ItemId { get; set; }

        /// <summary>
        /// The item name
        /// </summary>
        /// <value></value>
        public string Name { get; set; }

        /// <summary>
        /// The file name (without extension) the item is stored under in a revision.
        /// </summary>
        [XmlIgnore, HashIgnore, ScriptIgnore]
        public virtual string CourierFileName => ItemId == null ? Name : ItemId.Id;


        [XmlIgnore]
        [ScriptIgnore]
        [HashIgnore]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Item type / system object type
        /// </summary>
        [HashIgnore]
        public ItemType ItemType
        {
            get { return _itemType; }
            set { _itemType = value; }
        }

        /// <summary>
        /// if True - clears the cache and regenerates the item.
        /// </summary>
        [XmlIgnore]
        [ScriptIgnore]
        [HashIgnore]
        public bool PostProcess { get; set; }

        /// <summary>
        /// Reference to the ItemProvider that provided this item
        /// </summary>
        /// <value></value>
        [XmlIgnore]
        [HashIgnore]
        [ScriptIgnore]
        public virtual ItemProvider Provider { get; set; }

        private ResourceCollection _resources;


        /// <summary>
        /// Used to track resources and files that are required as part of the transfer
        /// </summary>
        [HashIgnore]
        public virtual ResourceCollection Resources
        {
            get
            {
                if (_resources == null) _resources = new ResourceCollection(ItemId);
                return _resources;
            }
            set { _resources = value; }
        }

        /// <summary>
        /// Tracks the status of the item when process by certain procedures.
        /// </summary>
        [HashIgnore]
        [ScriptIgnore]
        [XmlIgnore]
        public ItemStatus Status { get; set; }

        /// <summary>
        /// If an item is in a seriously invalid state and we need to error out the extraction
        /// we'll include the exception
        /// </summary>
        [HashIgnore]
        [XmlIgnore]
        [ScriptIgnore]
        public Exception ExtractionException { get; set; }

        private string _hash;

        /// <summary>
        /// This will create (overriden by item types that need to do anything special) a verification hash for the item
        /// that will later be used to verify that the items are in the same state during upload and download
        /// (this is also used to detect if two files are the same).
        /// </summary>
        /// <remarks>
        /// Inheritorts need to have the Dependencies and Resources populated if they contain dependencies.
        /// </remarks>
        /// <returns></returns>
        public virtual string GetHash()
        {
            // Cached after the first success, so later changes to the item do not change the hash.
            if (_hash != null) return _hash;

            //Sort by the DependencyPath
            Dependencies.Sort((x, y) => x.ItemId.CompareTo(y.ItemId));

            var hasher = new Hasher();

            string chk;

            using (var stream = new MemoryStream())
            using (var writer = new InvariantStreamWriter(stream, false))
            {

                hasher.AppendHashFromClass(writer, this);
                // Flushed so the debug dump and the checksum see every written byte.
                writer.Flush();


                var key = ConfigurationManager.AppSettings["DeployHashDebug"];
                // Setting the "DeployHashDebug" app setting to "true" logs the raw hash input.
                if (!String.IsNullOrWhiteSpace(key) && key == "true")
                {
                    CourierLogHelper.Info<Item>(string.Format("DEBUG HASH: {0}, {1}", GetType(), System.Text.Encoding.UTF8.GetString(stream.ToArray())));
                }

                // The stream position is at the end after writing; the checksum is expected to
                // read the whole buffer regardless.
                chk = IO.CheckSumFromStream(stream);
                }
            if (chk.IsNullOrWhiteSpace())
            {
                // A blank checksum is not cached, so the next call recomputes it.
                return string.Empty;
            }

            _hash = chk;
            return _hash;
        }
    }
}
