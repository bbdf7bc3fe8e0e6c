/*
 * Abstract base for content items. It holds tree position (parent unique id, sort order, level), a
 * unique id, creation metadata, relations and a tag flag, and each subclass supplies the content
 * type alias.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.ItemProviders
{
    public abstract class ContentBase : Item
    {
        protected ContentBase()
        {
            // Starts empty because HandleItemPostProcess iterates Relations without a null check.
            Relations = new List<Relation>();
        }

        /// <summary>
        /// Guid.Empty means the item has no parent; PerformHandlePack then adds no parent
        /// dependency.
        /// </summary>
        public Guid ParentUniqueId { get; set; }
        public int SortOrder { get; set; }
        public int Level { get; set; }

        public Guid UniqueId { get; set; }

        [HashIgnore, XmlIgnore]
        public DateTime CreateDate { get; set; }

        [HashIgnore]
        public string User { get; set; }

        [HashIgnore]
        public List<Relation> Relations { get; set; }

        [HashIgnore, XmlIgnore]
        public bool HasTags { get; set; }

        [XmlIgnore]
        public abstract string ContentTypeAlias { get; set; }
    }
}
