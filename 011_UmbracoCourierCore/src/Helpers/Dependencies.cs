/*
 * Translates a node identifier held as text (a numeric id, a guid or a name) into another of these
 * forms by looking it up through the context's database persistence. Both public overloads funnel
 * into Convert. Convert parses the value for the chosen direction and asks the persistence for the
 * other form. Guid.Empty, 0 or an empty name count as "not found", and then the caller gets its
 * input back. The name-based directions need a node object type and return the value as it is
 * without one.
 */
using System;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.Core.Helpers
{
    /// <summary>
    /// Converts node identifiers (id, unique id, name) between environments through the
    /// context's database persistence. A value that cannot be converted comes back unchanged.
    /// </summary>
    public static class Dependencies
    {
        public static string ConvertIdentifier(string value, IdentifierReplaceDirection direction, ExecutionContext context)
        {
            return Convert(value, null, direction, context);
        }

        public static string ConvertIdentifier(string value, Guid nodeObjectType, IdentifierReplaceDirection direction, ExecutionContext context)
        {
            return Convert(value, nodeObjectType, direction, context);
        }

        /// <summary>
        /// A blank value or a missing context returns the input untouched. Example:
        /// FromNodeIdToGuid with "1050" parses 1050, looks up that node's guid and returns it in
        /// the default hyphenated form. With "abc" the parse fails and "abc" comes back.
        /// </summary>
        private static string Convert(string value, Guid? type, IdentifierReplaceDirection direction, ExecutionContext context)
        {
            if (string.IsNullOrWhiteSpace(value) || context == null)
                return value;
            var db = context.DatabasePersistence;
            int id;
            Guid guid;
            switch (direction)
            {
                case IdentifierReplaceDirection.FromNodeIdToGuid:
                    return int.TryParse(value, out id) ? GuidText(ToGuid(db, id, type), value) : value;
                case IdentifierReplaceDirection.FromGuidToNodeId:
                    return Guid.TryParse(value, out guid) ? IdText(ToId(db, guid, type), value) : value;
                case IdentifierReplaceDirection.FromNodeNameToGuid:
                    return type.HasValue ? GuidText(db.GetUniqueId(value, type.Value), value) : value;
                case IdentifierReplaceDirection.FromGuidToNodeName:
                    return type.HasValue && Guid.TryParse(value, out guid) ? NameText(db.GetNodeName(guid, type.Value), value) : value;
                // This takes two lookups, name to guid and then guid to id. A name with no guid
                // stops after the first and the name is kept.
                case IdentifierReplaceDirection.FromNameToNodeId:
                    if (!type.HasValue) return value;
                    guid = db.GetUniqueId(value, type.Value);
                    return guid == Guid.Empty ? value : IdText(ToId(db, guid, type), value);
                case IdentifierReplaceDirection.FromNodeIdToName:
                    if (!type.HasValue || !int.TryParse(value, out id)) return value;
                    guid = ToGuid(db, id, type);
                    return guid == Guid.Empty ? value : NameText(db.GetNodeName(guid, type.Value), value);
            }
            // Any direction not handled above leaves the value unchanged.
            return value;
        }

        private static Guid ToGuid(ItemCrudProvider db, int id, Guid? type)
        {
            return type.HasValue ? db.GetUniqueId(id, type.Value) : db.GetUniqueId(id);
        }

        private static int ToId(ItemCrudProvider db, Guid guid, Guid? type)
        {
            return type.HasValue ? db.GetNodeId(guid, type.Value) : db.GetNodeId(guid);
        }

        private static string GuidText(Guid guid, string original)
        {
            return guid == Guid.Empty ? original : guid.ToString();
        }

        private static string IdText(int id, string original)
        {
            return id == 0 ? original : id.ToString();
        }

        private static string NameText(string name, string original)
        {
            return string.IsNullOrEmpty(name) ? original : name;
        }
    }
}
