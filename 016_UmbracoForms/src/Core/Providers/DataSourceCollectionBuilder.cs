/*
 * Lazy builder that produces DataSourceCollection from FormDataSourceType items.
 */
using Umbraco.Core.Composing;
using Umbraco.Forms.Core.Enums.FormDataSources;

namespace Umbraco.Forms.Core.Providers
{
    public class DataSourceCollectionBuilder : LazyCollectionBuilderBase<DataSourceCollectionBuilder,DataSourceCollection, FormDataSourceType>
    {
        /// <summary>
        /// This returns the instance typed as the derived builder, for the base class to use.
        /// </summary>
        protected override DataSourceCollectionBuilder This => this;
    }
}
