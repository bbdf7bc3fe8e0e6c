using System;

namespace Umbraco.Courier.Core
{
    public class Dependency : IDependency, IComparable<Dependency>
    {
        /// <summary>
        /// Initialize a new dependency with only the registration unit
        /// </summary>
        /// <param name="ItemId"></param>
        public Dependency(ItemIdentifier itemId)
        {
            ItemId = itemId;
            ForceHashCheck = false;
        }

        /// <summary>
        /// Initialize a new dependency with a dependency name and registration unit
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ItemId"></param>
        public Dependency(string name, ItemIdentifier itemId)
        {
            ItemId = itemId;
            Name = name;
            ForceHashCheck = false;
        }

        /// <summary>
        /// Initialize a new dependency with a dependency name and udi
        /// </summary>
        /// <param name="name"></param>
        /// <param name="udi"></param>
        [Obsolete("Use the ctor specifying a ItemIdentifier instead")]
        public Dependency(string name, string id, Guid provider)
        {
            ItemId = new ItemIdentifier(id, provider);
            Name = name;
            ForceHashCheck = false;
        }

        /// <summary>
        /// Initialize a new dependency with a dependency name and id/provider
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <param name="provider"></param>
        [Obsolete("Use the ctor specifying a ItemIdentifier instead")]
        public Dependency(string id, Guid provider)
        {
            ItemId = new ItemIdentifier(id, provider);
            ForceHashCheck = false;
        }

        /// <summary>
        /// Parameterless constructor for serializers; ForceHashCheck keeps its default false.
        /// </summary>
        public Dependency()
        {

        }

        /// <summary>
        /// Experimental, if this value is set to true, then during download a comparison of this dependencies hash to the local hash will
        /// occur and if they don't match then this dependency will get pulled back in for extraction, then the item will get re-uploaded to the target
        /// </summary>
        public bool IsChild { get; set; }

        /// <summary>
        /// The unit for the dependency
        /// </summary>
        /// <value></value>
        public ItemIdentifier ItemId { get; set; }

        /// <summary>
        /// The name of the dependency
        /// </summary>
        /// <value></value>
        public string Name { get; set; }

        /// <summary>
        /// If this is true a detailed check will be performed to see if a hash exists locally and if the hash matches locally.
        /// If this is false, a hash check will not be performed and the dependency item will not be pulled if the item exists locally.
        /// </summary>
        public bool ForceHashCheck { get; set; }

        /// <summary>
        /// A string value that specifies a relation alias for a dependency - the nature of the relationship could be defined for a particular dependency with a relation
        /// </summary>
        public string RelationAlias { get; set; }

        /// <summary>
        /// When this is true, the dependency is actually a transfer object that has a dependency (i.e. a document/media/content object with children) that needs to be 
        /// retrieved as well since it is not really an external dependency, but an internally used dependency
        /// </summary>
        internal bool TransferObjectWithDependency { get; set; }


        /// <summary>
        /// Orders by ItemId, then by ordinal Name only when both names are non-empty. Otherwise
        /// items with equal ids compare as 0 even if one name is set.
        /// </summary>
        public int CompareTo(Dependency other)
        {
            // Throws if ItemId or other is null.
            var result = ItemId.CompareTo(other.ItemId);
            if (result != 0)
            {
                return result;
            }
           
            if (!string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(other.Name))
            {
                result = string.Compare(Name, other.Name, StringComparison.Ordinal);
            }

            return result;
        }
    }
}
