/*
 * Older storage contract for form data sources, working with FormDataSource objects by Guid or
 * string id through file-oriented members such as GetFromFile, SaveToFile and RootFolderPath.
 * Every member except GetDataSource carries an Obsolete attribute. Its text names the
 * DataSourceService member to use instead, or says the member is deprecated. Find returns a path
 * as a string, while TryFind reports success as a bool and passes the path out through
 * resultFilePath. Saving takes either an id with an optional directory or an explicit path.
 */
using System;
using System.Collections.Generic;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.Data.Storage
{
    public interface IDataSourceStorage
    {
        // events
        [Obsolete("Use DataSourceService Creating")]
        event EventHandler<FormDataSourceEventArgs> Creating;
        [Obsolete("Use DataSourceService Created")]
        event EventHandler<FormDataSourceEventArgs> Created;
        [Obsolete("Use DataSourceService Saving")]
        event EventHandler<FormDataSourceEventArgs> Saving;
        [Obsolete("Use DataSourceService Saved")]
        event EventHandler<FormDataSourceEventArgs> Saved;
        [Obsolete("Use DataSourceService Deleting")]
        event EventHandler<FormDataSourceEventArgs> Deleting;
        [Obsolete("Use DataSourceService Deleted")]
        event EventHandler<FormDataSourceEventArgs> Deleted;

        // properties
        [Obsolete("This property is deprecated")]
        string Folder { get; }

        // methods

        [Obsolete("Use DataSourceService Get()")]
        IEnumerable<FormDataSource> GetAllDataSources();
        /// <summary>
        /// The only member here without an Obsolete attribute, so it is the lookup to keep calling
        /// where this storage is still used.
        /// </summary>
        FormDataSource GetDataSource(Guid id);
        [Obsolete("Use DataSourceService Insert(FormDataSource formDataSource)")]
        FormDataSource InsertDataSource(FormDataSource datasource);
        [Obsolete("Use DataSourceService Delete(FormDataSource formDataSource)")]
        bool DeleteDataSource(FormDataSource datasource);
        [Obsolete("Use DataSourceService Update(FormDataSource formDataSource)")]
        FormDataSource UpdateDataSource(FormDataSource datasource);

        [Obsolete("Use DataSourceStorage Get()")]
        IEnumerable<FormDataSource> GetAll();
        [Obsolete("Use DataSourceService Get()")]
        IDictionary<string, FormDataSource> GetAllAsDictionary();
        /// <summary>
        /// GetFromFile, DeleteFile and SaveToFile each come in a Guid overload and a string
        /// overload, and each Obsolete text points at the matching service method.
        /// </summary>
        [Obsolete("Use DataSourceService Get(Guid id)")]
        FormDataSource GetFromFile(Guid id);
        [Obsolete("Use DataSourceService Get(string id)")]
        FormDataSource GetFromFile(string id);
        [Obsolete("Use DataSourceService Delete(Guid id)")]
        void DeleteFile(Guid id);
        [Obsolete("Use DataSourceService Delete(string id)")]
        void DeleteFile(string id);
        [Obsolete("This method is deprecated")]
        string Find(string id);
        [Obsolete("Use DataSourceService Insert(FormDataSource formDataSource)")]
        void SaveToFile(FormDataSource item, Guid id, string directory = "");
        [Obsolete("Use DataSourceService Insert(FormDataSource formDataSource)")]
        void SaveToFile(FormDataSource item, string id, string directory = "");
        /// <summary>
        /// Takes a path argument in place of the directory argument that SaveToFile accepts.
        /// </summary>
        [Obsolete("Use DataSourceService Insert(FormDataSource formDataSource)")]
        void SaveToSpecificPath(FormDataSource item, string id, string path);
        [Obsolete("This method is deprecated")]
        string GenerateFileName(string id, string directory = "");
        [Obsolete("This method is deprecated")]
        bool TryFind(string id, out string resultFilePath);
        [Obsolete("This method is deprecated")]
        string RootFolderPath();
    }
}
