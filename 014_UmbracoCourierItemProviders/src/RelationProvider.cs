using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    public class RelationProvider : GenericItemProvider<Relation>
    {

        public RelationProvider()
        {
            Id = ProviderIDCollection.relationItemProviderGuid;
        }

        public override Relation HandleItemPack(ItemIdentifier id)
        {
            var dto = base.HandleItemPack(id);
            // A null pack stays null here, so no dependencies are attached.
            if (dto == null)
                return null;

            dto.Dependencies.Add(dto.ChildId);
            dto.Dependencies.Add(dto.ParentId);
            // The relation type is keyed by its alias under the relation-type provider, so the
            // receiving side can resolve the type even where numeric ids differ.
            dto.Dependencies.Add(new ItemIdentifier(dto.RelationTypeAlias,ProviderIDCollection.relationTypeItemProviderGuid));
            
            return dto;
        }
    }
}
