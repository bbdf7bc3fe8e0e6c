/*
 * Copies every data source from the storage layer into the database through the data source
 * service, logging each one at debug level. It returns the list it copied so the caller can use
 * the same entities. The whole list is read before any insert, and nothing here removes entries
 * from storage.
 */
using Umbraco.Forms.Core.Services;
using Umbraco.Core.Logging;
using System.Linq;
using System.Collections.Generic;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Core.Migrations.V_8_5_0
{
    internal class DataSourceFilesToDb
    {
        private readonly IDataSourceService _dataSourceService;
        private readonly IDataSourceStorage _dataSourceStorage;
        private readonly ILogger _logger;

        public DataSourceFilesToDb(IDataSourceService dataSourceService, IDataSourceStorage dataSourceStorage, ILogger logger)
        {
            _dataSourceService = dataSourceService;
            _dataSourceStorage = dataSourceStorage;
            _logger = logger;
        }

        public IEnumerable<FormDataSource> Migrate()
        {
            // ToList reads the storage results once, so the loop and the returned sequence see the
            // same objects instead of querying storage again.
            var dataSources = _dataSourceStorage.GetAllDataSources().ToList();
            foreach (var dataSource in dataSources)
            {
                _logger.Debug<DataSourceFilesToDb>(
                    "Migrating {FormEntity} {FormEntityName} - {FormEntityId} to the database", "datasource",
                    dataSource.Name, dataSource.Id);

                _dataSourceService.Insert(dataSource);
            }

            return dataSources;
        }
    }
}
