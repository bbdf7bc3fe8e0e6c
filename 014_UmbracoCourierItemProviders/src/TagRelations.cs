using System;
using System.Collections.Generic;
using System.Text;
using Umbraco.Core;
using Umbraco.Courier.Core;
using System.IO;
using Umbraco.Courier.Core.Helpers;
using System.Linq;
using System.Configuration;
using Umbraco.Courier.Persistence;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.ItemProviders
{
    /// <summary>
    /// A container object that represents all tag relations for a certain document item
    /// </summary>
    public class TagRelations : Item
    {
        public TagRelations()
        {
            this.PropertyTagRelations = new List<TagRelation>();
        }

        public TagRelations(ExecutionContext ctx, Guid associatedNodeId, Guid associatedNodeObjectType)
            : this()
        {
            this.AssociatedNodeObjectType = associatedNodeObjectType;
            this.AssociatedNodeId = associatedNodeId;
            // The id is derived from the associated node's guid, so each node has at most one
            // tag-relations item and it is the same on every environment.
            this.ItemId = ctx.CreateId(this.AssociatedNodeId.ToString(), ProviderIDCollection.tagRelationsProviderGuid);
        }

        private string _hash;
        /// <summary>
        /// Sets the hash and the result to be returned for this item
        /// </summary>
        /// <returns>Hash (CheckSum) for this item</returns>
        public override string GetHash()
        {
            // The hash is cached on first success; changing tags afterwards will not change it.
            if (_hash != null) return _hash;

            using (var ms = new MemoryStream())
            {
                using (var writer = new InvariantStreamWriter(ms, false))
                {
                    // Base hash first, then aliases and tags, so any change in either alters the
                    // checksum.
                    writer.Write(base.GetHash());
                    //this will ensure that we generate the hash based on the combination of property alias + tag strings in an ordered fashion
                    //to return the same hash across environments
                    foreach (var tagRelation in this.PropertyTagRelations
                        .OrderBy(x => x.PropertyTypeAlias)
                        .Where(propTags => propTags.Tags.Any()))
                    {
                        writer.Write(tagRelation.PropertyTypeAlias);
                        foreach (var t in tagRelation.Tags
                            .OrderBy(x => x.Group)
                            .ThenBy(x => x.Name))
                        {
                            writer.Write(t.Name);
                            writer.Write(t.Group);
                        }
                    }
                    writer.Flush();

                    //Allow debugging of what the hash is actually calculating since we're using a custom string calculation method.
                    var debugHash = System.Configuration.ConfigurationManager.AppSettings["DeployHashDebug"];
                    if (!string.IsNullOrWhiteSpace(debugHash) && debugHash == "true")
                    {
                        CourierLogHelper.Warn<TagRelation>("DEBUG HASH: " + Encoding.UTF8.GetString(ms.ToArray()));
                    }
                    
                    // The stream is flushed before this so the checksum covers every written
                    // value.
                    var checksum = IO.CheckSumFromStream(ms);
                    if (checksum.IsNullOrWhiteSpace())
                    {                        
                        // An empty checksum is not cached, so the next call tries again.
                        return string.Empty;
                    }
                    _hash = checksum;
                    return _hash;
                }
            }
        }

        /// <summary>
        /// Left out of the base hash because the ordered loop above covers it; hashing list order
        /// would differ between environments.
        /// </summary>
        [HashIgnore]
        public List<TagRelation> PropertyTagRelations { get; set; }

        /// <summary>
        /// Gets/sets the content/media/member id that this relates to
        /// </summary>
        public Guid AssociatedNodeId { get; set; }


        /// <summary>
        /// Gets/sets the object type of the node that this relates to
        /// </summary>
        public Guid AssociatedNodeObjectType { get; set; }
    }

}
