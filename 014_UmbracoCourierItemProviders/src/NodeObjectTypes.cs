/*
 * Re-exposes the node object type ids from UmbracoNodeObjectTypeIds under a class marked obsolete.
 * The false flag on the attribute makes any use a compiler warning rather than an error. The
 * single lookup method forwards straight to the method of the same name there.
 */
using System;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    [Obsolete("Obsolete, use Umbraco.Courier.Core.UmbracoNodeObjectTypeIds instead", false)]
    public class NodeObjectTypes
    {
        #region Static Fields

        // Content
        public static Guid ContentItem = UmbracoNodeObjectTypeIds.ContentItem;
        /// <summary>
        /// These fields are static but not readonly; each copies its value from
        /// UmbracoNodeObjectTypeIds when the class is initialised, and assigning one changes it
        /// only here.
        /// </summary>
        public static Guid ContentItemType = UmbracoNodeObjectTypeIds.ContentItemType;

        // Data type
        public static Guid DataType = UmbracoNodeObjectTypeIds.DataType;

        // Content types
        public static Guid Document = UmbracoNodeObjectTypeIds.Document;
        public static Guid Blueprint = UmbracoNodeObjectTypeIds.Blueprint;
        public static Guid DocumentType = UmbracoNodeObjectTypeIds.DocumentType;

        // Media types
        public static Guid Media = UmbracoNodeObjectTypeIds.Media;
        public static Guid MediaType = UmbracoNodeObjectTypeIds.MediaType;

        // Members
        public static Guid Member = UmbracoNodeObjectTypeIds.Member;
        public static Guid MemberGroup = UmbracoNodeObjectTypeIds.MemberGroup;
        public static Guid MemberType = UmbracoNodeObjectTypeIds.MemberType;

        // System
        public static Guid RecycleBin = UmbracoNodeObjectTypeIds.RecycleBin;
        public static Guid ROOT = UmbracoNodeObjectTypeIds.ROOT;

        // Old data types
        public static Guid Stylesheet = UmbracoNodeObjectTypeIds.Stylesheet;
        public static Guid StylesheetProperty = UmbracoNodeObjectTypeIds.StylesheetProperty;
        public static Guid Template = UmbracoNodeObjectTypeIds.Template;

        #endregion

        #region Public methods

        /// <summary>
        /// The nullable result lets callers such as TagRelationsProvider treat an unmapped node
        /// object type as having no provider.
        /// </summary>
        public static Guid? GetCourierProviderFromNodeObjectType(Guid nodeObjectType)
        {
            return UmbracoNodeObjectTypeIds.GetCourierProviderFromNodeObjectType(nodeObjectType);
        }

        #endregion
    }
}
