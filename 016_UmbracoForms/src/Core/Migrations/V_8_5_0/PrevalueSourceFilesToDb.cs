/*
 * Copies every prevalue source from storage into the database through the prevalue source service,
 * logging each one at debug level. It returns the copied list so the caller works with the same
 * objects. As with the data source copy, the storage results are read into a list first, so the
 * returned sequence does not query storage again.
 */
using Umbraco.Forms.Core.Services;
using Umbraco.Core.Logging;
using System.Linq;
using System.Collections.Generic;
using Umbraco.Forms.Core.Interfaces;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Core.Migrations.V_8_5_0
{
    internal class PrevalueSourceFilesToDb
    {
        private readonly IPrevalueSourceService _prevalueSourceService;
        private readonly IPrevalueSourceStorage _prevalueSourceStorage;
        private readonly ILogger _logger;

        public PrevalueSourceFilesToDb(IPrevalueSourceService prevalueSourceService, IPrevalueSourceStorage prevalueSourceStorage, ILogger logger)
        {
            _prevalueSourceService = prevalueSourceService;
            _prevalueSourceStorage = prevalueSourceStorage;
            _logger = logger;
        }

        public IEnumerable<IFieldPreValueSource> Migrate()
        {
            var preValueSources = _prevalueSourceStorage.GetAllPrevalueSources().ToList();
            foreach (var prevalueSource in preValueSources)
            {
                _logger.Debug<PrevalueSourceFilesToDb>(
                    "Migrating {FormEntity} {FormEntityName} - {FormEntityId} to the database", "prevalue",
                    prevalueSource.Name, prevalueSource.Id);

                _prevalueSourceService.Insert(prevalueSource);
            }

            return preValueSources;
        }
    }
}
