/*
 * Base for container items, holding a unique id and an optional parent id and parent type.
 */
using System;
using Umbraco.Courier.Core;
using System.Xml.Serialization;

namespace Umbraco.Courier.ItemProviders
{
    public class Container : Item
    {
        /// <summary>
        /// Hashed only when UmbracoCompatibilityHelper.TransferContentTypesByUniqueIds is true,
        /// because ContentTypeHashIgnoreChecker ignores every other case.
        /// </summary>
        [HashIgnore(typeof(ContentTypeHashIgnoreChecker))]
        public Guid UniqueId { get; set; }
        public Guid? ParentId { get; set; }
        public Guid? ParentType { get; set; }
    }
}
