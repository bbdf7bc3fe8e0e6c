/*
 * Implements the older data-source storage interface by forwarding each working member to
 * IDataSourceService, so code that is injected with IDataSourceStorage reaches the service. Every
 * save overload calls Insert, reads call Get, and deletes call Delete, with string ids parsed as
 * GUIDs. Path-oriented members and the events are marked obsolete with error set to true, so any
 * use of them in compiled source is a build error. Most of those path members throw
 * NotImplementedException if they are reached at run time anyway.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Umbraco.Forms.Core.Services;

namespace Umbraco.Forms.Core.Data.Storage
{
    /// <summary>
    /// Used as a proxy to places that currently call the DataSourceStorage however should be using the DataSourceService
    /// 
    /// Can be dependency injected using IDataSourceStorage as we an implementation of it.
    /// 
    /// This is a bit of a SMELL as I am not sure how to handle the events which use to be available on the storage classes
    /// so this is currently just marked as obsolete but will require a lot of casting (if its even possible) to get hold
    /// of the underlying service to subscribe to the events.
    /// </summary>
    internal class DataSourceStorageProxy : Forms.Data.Storage.IDataSourceStorage
    {
        /// <summary>
        /// The only state; every non-throwing member delegates to it.
        /// </summary>
        private readonly IDataSourceService _dataSourceService;

        public DataSourceStorageProxy(IDataSourceService dataSourceService) =>
            _dataSourceService = dataSourceService;

        /// <summary>
        /// Because the Obsolete error flag is true, subscribing to this or any of the events below
        /// fails to compile.
        /// </summary>
        [Obsolete("Use DataSourceStorageService Creating", true)]
        public event EventHandler<FormDataSourceEventArgs> Creating;
        [Obsolete("Use DataSourceStorageService Created", true)]
        public event EventHandler<FormDataSourceEventArgs> Created;
        [Obsolete("Use DataSourceStorageService Saving", true)]
        public event EventHandler<FormDataSourceEventArgs> Saving;
        [Obsolete("Use DataSourceStorageService Saved", true)]
        public event EventHandler<FormDataSourceEventArgs> Saved;
        [Obsolete("Use DataSourceStorageService Deleting", true)]
        public event EventHandler<FormDataSourceEventArgs> Deleting;
        [Obsolete("Use DataSourceStorageService Deleted", true)]
        public event EventHandler<FormDataSourceEventArgs> Deleted;

        #region Path

        /// <summary>
        /// Reading this property throws NotImplementedException; the error-level Obsolete already
        /// blocks it at compile time.
        /// </summary>
        [ExcludeFromCodeCoverage]
        [Obsolete("This is deprecated", true)]
        public string Folder => throw new NotImplementedException();

        #endregion

        #region FileBaseStorage methods

        /// <summary>
        /// Returns whatever the service's Insert returns.
        /// </summary>
        [Obsolete("Use DataSourceService Insert(FormDataSource formDataSource)")]
        public FormDataSource InsertDataSource(FormDataSource datasource) =>
            _dataSourceService.Insert(datasource);

        /// <summary>
        /// The id and directory arguments are not passed on, and no SaveToFile or
        /// SaveToSpecificPath overload ever calls Update.
        /// </summary>
        [Obsolete("Use DataSourceService Insert(FormDataSource formDataSource)")]
        public void SaveToFile(FormDataSource item, Guid id, string directory = "") =>
            _dataSourceService.Insert(item);

        [Obsolete("Use DataSourceService Insert(FormDataSource formDataSource)")]
        public void SaveToFile(FormDataSource item, string id, string directory = "") =>
            _dataSourceService.Insert(item);

        [Obsolete("Use DataSourceService Insert(FormDataSource formDataSource)")]
        public void SaveToSpecificPath(FormDataSource item, string id, string path) =>
            _dataSourceService.Insert(item);

        #endregion

        #region FileStorageNoEntityBase methods

        /// <summary>
        /// Behaves the same as GetAllDataSources below.
        /// </summary>
        [Obsolete("Use DataSourceService Get()")]
        public IEnumerable<FormDataSource> GetAll() =>
            _dataSourceService.Get();

        [Obsolete("Use DataSourceService Get()")]
        public IEnumerable<FormDataSource> GetAllDataSources() =>
            _dataSourceService.Get();

        [Obsolete("Use DataSourceService Get(Guid id)")]
        public FormDataSource GetDataSource(Guid id) =>
            _dataSourceService.Get(id);

        [Obsolete("Use DataSourceService Get(Guid id)")]
        public FormDataSource GetFromFile(Guid id) =>
            _dataSourceService.Get(id);

        /// <summary>
        /// new Guid throws FormatException for a string that is not a GUID and
        /// ArgumentNullException for null.
        /// </summary>
        [Obsolete("Use DataSourceService Get(Guid id)")]
        public FormDataSource GetFromFile(string id) =>
            _dataSourceService.Get(new Guid(id));

        [Obsolete("Use DataSourceService Update(FormDataSource formDataSource)")]
        public FormDataSource UpdateDataSource(FormDataSource datasource) =>
            _dataSourceService.Update(datasource);

        /// <summary>
        /// Returns the service's result, whereas the DeleteFile overloads return nothing.
        /// </summary>
        [Obsolete("Use DataSourceService Delete(FormDataSource formDataSource)")]
        public bool DeleteDataSource(FormDataSource datasource) =>
            _dataSourceService.Delete(datasource);

        [Obsolete("Use DataSourceService Delete(Guid id)")]
        public void DeleteFile(Guid id) =>
            _dataSourceService.Delete(id);

        /// <summary>
        /// Parses the id exactly as GetFromFile(string) does, with the same exceptions.
        /// </summary>
        [Obsolete("Use DataSourceService Delete(Guid id)")]
        public void DeleteFile(string id) =>
            _dataSourceService.Delete(new Guid(id));

        #endregion

        #region IDataSourceStorage Methods


        /// <summary>
        /// These members have no service equivalent and are blocked at compile time by the
        /// error-level Obsolete.
        /// </summary>
        [ExcludeFromCodeCoverage]
        [Obsolete("This method is deprecated", true)]
        public string Find(string id) => throw new NotImplementedException();

        [Obsolete("This method is deprecated", true)]
        public string GenerateFileName(string id, string directory = "") => throw new NotImplementedException();

        [ExcludeFromCodeCoverage]
        [Obsolete("This method is deprecated", true)]
        public IDictionary<string, FormDataSource> GetAllAsDictionary() => throw new NotImplementedException();

        [ExcludeFromCodeCoverage]
        [Obsolete("This method is deprecated", true)]
        public string RootFolderPath() => throw new NotImplementedException();

        [ExcludeFromCodeCoverage]
        [Obsolete("This method is deprecated", true)]
        public bool TryFind(string id, out string resultFilePath)
        {
            resultFilePath = string.Empty;
            return true;
        }

        #endregion
    }
}
