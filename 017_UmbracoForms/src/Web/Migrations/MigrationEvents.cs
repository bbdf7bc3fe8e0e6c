using System;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.ObjectResolution;
using Umbraco.Core.Persistence.Migrations;
using Semver;

namespace Umbraco.Forms.Web.Migrations
{
    /// <summary>
    /// Startup handler that runs pending Forms migrations once the application has started.
    /// </summary>
    [Weight(666)]
    public class MigrationEvents : ApplicationEventHandler
    {
        protected override void ApplicationStarted(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
        {
            HandleFormsMigrations();
        }

        private void HandleFormsMigrations()
        {
            // Try to get latest installed umbraco forms migration number
            var databaseFormsVersion = new SemVersion(0,0,0);
            // The highest recorded Forms migration (by version precedence: SemVersion has no default
            // ordering) is taken as the installed version; with none recorded it stays 0.0.0, so every step runs.
            var latestUmFormsMigration = ApplicationContext.Current.Services.MigrationEntryService.GetAll("UmbracoForms").OrderByDescending(x => x.Version, SemVersion.PrecedenceComparer).FirstOrDefault();
            if (latestUmFormsMigration != null)
            {
                databaseFormsVersion = latestUmFormsMigration.Version;
            }

            // Parse throws on a malformed version string, and that throw is outside the try below.
            var formsVersion = SemVersion.Parse(Forms.Core.Configuration.Version);

            ApplicationContext.Current.ProfilingLogger.Logger.Debug<MigrationEvents>("Versions: this=" + formsVersion + ", installed=" + databaseFormsVersion);

            // Check for equal version number and bail if so
            if (formsVersion == databaseFormsVersion)
            {
                // already configured
                return;
            }

            var migrationRunner = new MigrationRunner(ApplicationContext.Current.Services.MigrationEntryService, ApplicationContext.Current.ProfilingLogger.Logger, databaseFormsVersion, formsVersion, "UmbracoForms");

            // A failed migration is logged and not rethrown, so the site keeps starting.
            try
            {
                migrationRunner.Execute(ApplicationContext.Current.DatabaseContext.Database);
            }
            catch (Exception ex)
            {
                LogHelper.Error<MigrationEvents>("Error running Umbraco Forms migration", ex);
            }

        }
    }

    
}
