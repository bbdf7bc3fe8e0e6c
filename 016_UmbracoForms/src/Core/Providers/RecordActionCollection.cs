/*
 * Builds a collection of record action types from a LightInject service container, and looks one
 * up in it by its Guid Id.
 */
using LightInject;
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Composing;
using Umbraco.Forms.Core.Exceptions;
using Umbraco.Forms.Core.Models;

namespace Umbraco.Forms.Core.Providers
{
    public class RecordActionCollectionBuilder : LazyCollectionBuilderBase<RecordActionCollectionBuilder, RecordActionCollection, RecordActionType>
    {
        public RecordActionCollectionBuilder(IServiceContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Returns this builder, so that the inherited generic base can return the concrete builder
        /// type from chained calls.
        /// </summary>
        protected override RecordActionCollectionBuilder This => this;
    }

    public class RecordActionCollection : BuilderCollectionBase<RecordActionType>
    {
        public RecordActionType this[Guid id]
        {
            get
            {
                // Linear scan: if two items share an Id, the first one wins. An unknown Guid gives
                // null here, and the next line throws ProviderException with that Guid in its
                // message.
                var item = this.FirstOrDefault(x => x.Id == id);

                return item ?? throw new ProviderException(string.Format("Unable to find the Record Action with the GUID {0}", id));
            }
        }

        public RecordActionCollection(IEnumerable<RecordActionType> items) : base(items)
        { }
    }
}
