/*
 * Holds the registered data source types and looks one up by its Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Composing;
using Umbraco.Forms.Core.Enums.FormDataSources;
using Umbraco.Forms.Core.Exceptions;

namespace Umbraco.Forms.Core.Providers
{
    public class DataSourceCollection : BuilderCollectionBase<FormDataSourceType>
    {
        public DataSourceCollection(
            IEnumerable<FormDataSourceType> items) : base(CollectionBuilderHelper.GetItemsWithHighestPriority(items.ToArray()))
        {
        }

        public FormDataSourceType this[Guid id]
        {
            get
            {
                // The lookup is a linear scan that returns the first type with a matching Id. An
                // unknown id throws ProviderException instead of returning null.
                var type = this.FirstOrDefault(x => x.Id == id);
                if (type != null)
                {
                    return type;
                }

                throw new ProviderException(string.Format("Unable to find the Form DataSource with the GUID {0}", id));
            }
        }
    }
}
