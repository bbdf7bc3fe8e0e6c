/*
 * Web API endpoints that let a caller prepare an Umbraco site and restore its content from a fixed
 * baseline site through Umbraco Deploy. DeployInfrastructure and IsReady both use the count of
 * content type aliases, with three as the boundary, to judge whether infrastructure exists.
 * RestoreFromBaseLine starts a restore work item only when the worker is idle and the site has no
 * root content. The caller can then poll IsBusy until the shared Deploy worker finishes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Web.Http;
using Umbraco.Core;
using Umbraco.Core.Configuration;
using Umbraco.Core.IO;
using Umbraco.Deploy;
using Umbraco.Deploy.Configuration;
using Umbraco.Deploy.Environments;
using Umbraco.Deploy.Work;
using Umbraco.Web;
using Umbraco.Web.WebApi;
using Umbraco.Web.WebApi.Filters;

namespace Training.AutoDeploy
{
    public class RestoreContentController : UmbracoApiController
    {
        /// <summary>
        /// Taken from the static DeployComponent in the constructor, so every action uses the same
        /// environment and worker.
        /// </summary>
        private readonly LocalUmbracoEnvironment _environment;
        private readonly WorkItemFactory _workItems;

        private const string BASELINEURL = "https://baseline-site.example";
       
        private const string LIVEENVFILE = "../enviroment/live";
        private const string MARKER = "/data/deploy";
        
        public RestoreContentController()
        {
            _environment = DeployComponent.Environment;
            _workItems = DeployComponent.WorkItemFactory;
        }

        [HttpGet]
        public HttpResponseMessage DeployInfrastructure()
        {
            // Three or fewer aliases counts as "no infrastructure". For example, 3 aliases on an
            // idle worker creates the marker, while 4 does not; IsReady uses the matching "> 3"
            // test.
            if (Services.ContentTypeService.GetAllContentTypeAliases().Count() <=3 && _environment.Worker.Busy == false)
            {
                if (File.Exists(IOHelper.MapPath(MARKER)) == false)
                {
                    // File.Create returns an open stream; disposing it at once closes the handle
                    // so the empty marker file is not left locked.
                    File.Create(IOHelper.MapPath(MARKER)).Dispose();
               }
            }
            // OK is returned whether or not the marker was created.
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        [HttpGet]
        public HttpResponseMessage RestoreFromBaseLine()
        {
            // A busy worker is answered as IsBusy does, not as "already has content".
            if (_environment.Worker.Busy) return Request.CreateResponse(HttpStatusCode.ExpectationFailed);
            // A restore runs only into a site with no root content; otherwise the request falls
            // through to the 500 response.
            if (Umbraco.TypedContentAtRoot().Any() == false)
            {
                // The relative path of EnvironmentController's BeginSession API is appended to the
                // baseline host to form the absolute restore source.
                var path = Url.GetUmbracoApiServiceBaseUrl<EnvironmentController>(controller => controller.BeginSession(null));
                var source = new Uri(BASELINEURL + path, UriKind.Absolute);
                var excludedTypes = UmbracoConfig.For.DeploySettings().ExcludedEntityTypes;
                var workItem = _workItems.CreateTargetRestore(_environment, source, DeployConstants.RestoreSelectEntityTypes, DeployConstants.RestoreDeployEntityTypes, DeployConstants.RestoreIgnoreEntityTypes, excludedTypes);
                // The work runs on the Deploy worker with the configured timeout. The returned Id
                // lets the caller track it.
                _environment.Worker.Begin(workItem, UmbracoConfig.For.DeploySettings().SourceDeployTimeout);
                return Request.CreateResponse(HttpStatusCode.OK, new { WorkItemId = workItem.Id }, Configuration.Formatters.JsonFormatter);

            }

            return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Site already has content");

        
        }

        [System.Web.Http.HttpGet]
        public IHttpActionResult IsBusy()
        {
            // Idle gives 200 and busy gives 417, the same code RestoreFromBaseLine uses for a busy
            // worker.
            return _environment.Worker.Busy == false ? Ok() : StatusCode(HttpStatusCode.ExpectationFailed);

        }

        [System.Web.Http.HttpGet]
        public SiteStatus IsReady(string email)
        {
            // HasUser is false when no user matches the email.
            return new SiteStatus
            {
                HasContent = Umbraco.TypedContentAtRoot().Count() > 0,
                HasUser = Services.UserService.GetByEmail(email) != null,
                HasInfrastructure = Services.ContentTypeService.GetAllContentTypeAliases().Count() > 3
            };
        }

        /// <summary>
        /// Any exception while mapping or checking the path is reported as "not live".
        /// </summary>
        private bool IsLiveEnv()
        {
            try
            {
                return File.Exists(IOHelper.MapPath(LIVEENVFILE));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// DataMember names make the JSON keys camelCase.
    /// </summary>
    [DataContract]
    public class SiteStatus
    {
        [DataMember(Name = "hasContent")]
        public bool HasContent { get; set; }

        [DataMember(Name = "hasUser")]
        public bool HasUser { get; set; }

        [DataMember(Name = "hasInfrastructure")]
        public bool HasInfrastructure { get; set; }
    }
}
