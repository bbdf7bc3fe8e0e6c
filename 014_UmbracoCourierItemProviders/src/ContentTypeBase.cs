/*
 * Holds the data shared by packed content-type items: alias, description, icon, flags, properties,
 * tabs, parent folder and path. Properties marked HashIgnore, some with a checker type, are
 * handled specially in hash comparison. AnyAliasesChanged is also XmlIgnore and so never goes into
 * the serialized item.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    public abstract class ContentTypeBase : Item
    {   
        protected ContentTypeBase()
            : base()
        {
            // Both lists start empty so pack code can iterate them without null checks.
            Properties = new List<ContentTypeProperty>();
            Tabs = new List<Tab>();
        }

        [HashIgnore]
        public string Icon { get; set; }

        [HashIgnore]
        public string Thumbnail { get; set; }
        public string Alias { get; set; }
        public string Description { get; set; }
        public bool IsContainer { get; set; }
        public bool AllowAtRoot { get; set; }

        [HashIgnore(typeof(ContentTypeHashIgnoreChecker))]
        public Guid UniqueId { get; set; }
        public List<ContentTypeProperty> Properties { get; set; }
        public List<Tab> Tabs { get; set; }
        public Guid? ParentContainerId { get; set; }

        [HashIgnore(typeof(ContentTypeHashIgnoreCheckerWithoutUniqueIds))]
        public string PathGuids { get; set; }

        [HashIgnore, XmlIgnore]
        internal bool AnyAliasesChanged { get; set; }

    }
}
