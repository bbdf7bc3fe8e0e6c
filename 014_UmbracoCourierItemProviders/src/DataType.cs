/*
 * Deployable data type: its database storage type, property editor alias, ordered prevalues,
 * unique id and optional parent container.
 */
using System;
using System.Collections.Generic;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    public class DataType : Item
    {
        public DataType()
        {
            // Prevalues starts empty rather than null.
            this.Prevalues = new List<DataTypePrevalue>();
        }

        public string DataBaseDataType { get; set; }
        
        public string PropertyEditorAlias { get; set; }
        
        public List<DataTypePrevalue> Prevalues { get; set; }

        public Guid UniqueID { get; set; }
        public Guid? ParentContainerId { get; set; }
    }
}
