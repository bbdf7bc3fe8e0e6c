// Stand-in for the deployment module (the maker's product, not rebuilt): the environment, its worker, the
// work-item factory and the settings that 002 calls. The worker runs one item at a time in the background.
using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Umbraco.Core;
using Umbraco.Core.Configuration;
using Umbraco.Core.Logging;
using Umbraco.Deploy.Environments;
using Umbraco.Deploy.Work;
using Umbraco.Web.WebApi;

namespace Umbraco.Deploy
{
    public static class DeployComponent
    {
        public static LocalUmbracoEnvironment Environment { get; internal set; }
        public static WorkItemFactory WorkItemFactory { get; internal set; }
    }

    /// <summary>Builds the module's statics when the host starts.</summary>
    public class DeployStartup : ApplicationEventHandler
    {
        protected override void ApplicationStarting(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
        {
            DeployComponent.Environment = new LocalUmbracoEnvironment();
            DeployComponent.WorkItemFactory = new WorkItemFactory();
        }
    }

    public static class DeployConstants
    {
        public static readonly string[] RestoreSelectEntityTypes = { "document", "media" };
        public static readonly string[] RestoreDeployEntityTypes = { "document", "media", "document-type", "media-type", "data-type", "template", "dictionary-item", "macro" };
        public static readonly string[] RestoreIgnoreEntityTypes = { "member", "member-type", "member-group" };
    }
}

namespace Umbraco.Deploy.Configuration
{
    public class DeploySettings
    {
        public string[] ExcludedEntityTypes { get; set; }
        public int SourceDeployTimeout { get; set; }
    }

    public static class UmbracoConfigExtensions
    {
        /// <summary>From the site's appSettings deploy:ExcludedEntityTypes (comma list) and deploy:SourceDeployTimeout (seconds).</summary>
        public static DeploySettings DeploySettings(this UmbracoConfig config)
        {
            int timeout;
            return new DeploySettings
            {
                ExcludedEntityTypes = (ConfigurationManager.AppSettings["deploy:ExcludedEntityTypes"] ?? "")
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray(),
                SourceDeployTimeout = int.TryParse(ConfigurationManager.AppSettings["deploy:SourceDeployTimeout"], out timeout) ? timeout : 1200
            };
        }
    }
}

namespace Umbraco.Deploy.Environments
{
    public class LocalUmbracoEnvironment
    {
        public Worker Worker { get; } = new Worker();
    }

    /// <summary>Runs one work item at a time on a background thread; Busy while it runs.</summary>
    public class Worker
    {
        private volatile WorkItem _current;

        public bool Busy { get { return _current != null; } }

        public void Begin(WorkItem workItem, int timeout)
        {
            _current = workItem;
            Task.Run(() =>
            {
                try { workItem.Run(TimeSpan.FromSeconds(timeout)); }
                catch (Exception ex) { workItem.Error = ex; LogHelper.Error<Worker>("Work item " + workItem.Id + " failed", ex); }
                finally { _current = null; }
            });
        }
    }

    /// <summary>The module's endpoint that a target calls on its source to open a deploy session.</summary>
    public class EnvironmentController : UmbracoApiController
    {
        [System.Web.Http.HttpPost]
        public object BeginSession(object request)
        {
            return new { SessionId = Guid.NewGuid() };
        }
    }
}

namespace Umbraco.Deploy.Work
{
    public abstract class WorkItem
    {
        public Guid Id { get; } = Guid.NewGuid();
        public Exception Error { get; internal set; }
        internal abstract void Run(TimeSpan timeout);
    }

    /// <summary>Pulls the selected entity types from a source environment into this one.</summary>
    public class RestoreWorkItem : WorkItem
    {
        public Uri Source { get; internal set; }
        public string[] Select { get; internal set; }
        public string[] Deploy { get; internal set; }
        public string[] Ignore { get; internal set; }
        public string[] Excluded { get; internal set; }

        internal override void Run(TimeSpan timeout)
        {
            using (var client = new HttpClient { Timeout = timeout })
            {
                var response = client.PostAsync(new Uri(Source, "BeginSession"), new StringContent("")).Result;
                response.EnsureSuccessStatusCode();
            }
        }
    }

    public class WorkItemFactory
    {
        public WorkItem CreateTargetRestore(LocalUmbracoEnvironment environment, Uri source, string[] select, string[] deploy, string[] ignore, string[] excluded)
        {
            return new RestoreWorkItem { Source = source, Select = select, Deploy = deploy, Ignore = ignore, Excluded = excluded };
        }
    }
}
