/*
 * Packs a Relation through the generic provider, then records the documents it links and its
 * relation type as dependencies, so they are packed with it.
 */
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    public class RelationProvider : GenericItemProvider<Relation>
    {

        public RelationProvider()
        {
            Id = ProviderIDCollection.RelationItemProviderGuid;
        }

        public override Relation HandleItemPack(ItemIdentifier id)
        {
            var dto = base.HandleItemPack(id);
            // A missing relation returns null with no dependencies added.
            if (dto == null)
                return null;

            // Relation overrides both collections as plain properties the persister leaves null.
            dto.Dependencies = dto.Dependencies ?? new DependencyCollection(dto.ItemId);
            dto.Resources = dto.Resources ?? new ResourceCollection(dto.ItemId);
            // Both ends are keyed by their id as text under the document provider.
            dto.Dependencies.Add(dto.ChildId.ToString(), ItemProviderIds.documentItemProviderGuid);
            dto.Dependencies.Add(dto.ParentId.ToString(), ItemProviderIds.documentItemProviderGuid);
            // The relation type is referenced by its alias rather than by a numeric id.
            dto.Dependencies.Add(new ItemIdentifier(dto.RelationTypeAlias,ProviderIDCollection.relationTypeItemProviderGuid));
            
            return dto;
        }
    }
}
