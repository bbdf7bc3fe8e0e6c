/*
 * Exposes Web API endpoints that list upgrade steps and run an upgrade by delegating to an
 * UmbracoCoreUpgrader built from an UmbracoContext. A GET returns the upgrader's step setup, and a
 * POST passes install instructions to the upgrader. Failures are converted into validation error
 * responses carrying a view, a message and either a model or a step name; success returns the
 * progress model.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Umbraco.Core.IO;
using Umbraco.Web;
using Umbraco.Web.Install;
using Umbraco.Web.Install.Models;
using Umbraco.Web.Mvc;
using Umbraco.Web.WebApi;

namespace Umbraco.Courier.Persistence.Upgrades
{
    [AuthorizeUpgrade]
    [PluginController("Upgrades")]
    public class MinorVersionUpgradeServiceController : UmbracoApiController
    {
        private readonly UmbracoCoreUpgrader _umbracoCoreUpgrader;

        /// <summary>
        /// Uses UmbracoContext.Current, so construction throws ArgumentNullException when no
        /// current context exists.
        /// </summary>
        public MinorVersionUpgradeServiceController() : this(UmbracoContext.Current)
        {

        }

        public MinorVersionUpgradeServiceController(UmbracoContext umbracoContext)
        {
            if (umbracoContext == null) throw new ArgumentNullException("umbracoContext");
            // One upgrader per controller instance, shared by both actions.
            _umbracoCoreUpgrader = new UmbracoCoreUpgrader(umbracoContext);
        }

        public InstallSetup GetUpgradeSteps()
        {
            return _umbracoCoreUpgrader.GetUpgradeSteps();
        }

        public InstallProgressResultModel PostPerformUpgrade(InstallInstructions installModel)
        {
            if (installModel == null) throw new ArgumentNullException("installModel");

            var result = _umbracoCoreUpgrader.PerformUpgrade(installModel);

            // The exception is checked before the error, so when both are set the client sees only
            // the exception's view, model and message.
            if (result.Exception != null)
            {
                throw new HttpResponseException(
                    Request.CreateValidationErrorResponse(
                        new { view = result.Exception.View, model = result.Exception.ViewModel, message = result.Exception.Message }));
            }
            if (result.Error != null)
            {
                throw new HttpResponseException(Request.CreateValidationErrorResponse(
                        new { step = result.Error.StepName, view = result.Error.View, message = result.Error.Message }));
            }

            // Reached only when neither Exception nor Error is set.
            return result.Model;
        }        
    }
}
