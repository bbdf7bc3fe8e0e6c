/*
 * Implements the prevalue source service with no backing store. Lookups find nothing, and insert,
 * update and delete accept any input without keeping it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core.Services
{
    public class NoopPrevalueSourceService : IPrevalueSourceService
    {
        #region IBaseService
        public event EventHandler<FieldPreValueSourceEventArgs> Created;
        public event EventHandler<FieldPreValueSourceEventArgs> Deleted;
        public event EventHandler<FieldPreValueSourceEventArgs> Saved;
        public IEnumerable<IFieldPreValueSource> Get() => Enumerable.Empty<IFieldPreValueSource>();

        /// <summary>
        /// Returns null for every id, so callers must handle a missing source.
        /// </summary>
        public IFieldPreValueSource Get(Guid id) => null;

        public IFieldPreValueSource Insert(IFieldPreValueSource item) => null;

        public IFieldPreValueSource Update(IFieldPreValueSource item) => null;

        public bool Delete(IFieldPreValueSource item) => true;
        #endregion
    }
}
