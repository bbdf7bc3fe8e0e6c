/*
 * Implements the data source service contract without storing anything. Reads return nothing,
 * writes return null, and deletes report success, so callers get fixed empty answers rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core.Services
{
    public class NoopDataSourceService : IDataSourceService
    {
        #region IBaseService
        public event EventHandler<FormDataSourceEventArgs> Created;
        public event EventHandler<FormDataSourceEventArgs> Deleted;
        public event EventHandler<FormDataSourceEventArgs> Saved;

        /// <summary>
        /// Returns true for any item, including null, because there is nothing to remove.
        /// </summary>
        public bool Delete(FormDataSource item) => true;

        public IEnumerable<FormDataSource> Get() => Enumerable.Empty<FormDataSource>();

        public FormDataSource Get(Guid id) => null;

        public FormDataSource Insert(FormDataSource item) => null;

        public FormDataSource Update(FormDataSource item) => null;
        #endregion
    }
}
