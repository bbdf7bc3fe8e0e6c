// Stand-in for the CMS host (v7 era): the installer types the parts' upgrade endpoint calls. The stand-in
// creates its schema at start, so it has no installer steps. Not the host itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbraco.Core.IO;
using Umbraco.Web.Install.Models;

namespace Umbraco.Web.Install
{
    /// <summary>
    /// Imitates the host's installer types. GetAllSteps returns an empty sequence in this stub,
    /// unlike the host, which lists its setup steps. InstallStatusTracker keeps one static list of
    /// step status, saved as JSON to a file named after the install id.
    /// </summary>
    public class InstallHelper
    {
        public InstallHelper(UmbracoContext umbracoContext) { }

        /// <summary>The installer steps of the host: none, since the stand-in creates its tables when it starts.</summary>
        public IEnumerable<InstallSetupStep> GetAllSteps() { return Enumerable.Empty<InstallSetupStep>(); }
    }

    public class InstallException : Exception
    {
        public InstallException(string message, string view, object viewModel) : base(message) { View = view; ViewModel = viewModel; }
        public string View { get; private set; }
        public object ViewModel { get; private set; }
    }

    /// <summary>Keeps the status of an install's steps in App_Data/TEMP/Install/install_&lt;id&gt;.txt.</summary>
    public static class InstallStatusTracker
    {
        private static List<InstallTrackingItem> _steps = new List<InstallTrackingItem>();
        private static Guid _id;

        private static string FileOf(Guid id)
        {
            var folder = IOHelper.MapPath("~/App_Data/TEMP/Install");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "install_" + id.ToString("N") + ".txt");
        }

        private static void Save() { File.WriteAllText(FileOf(_id), JsonConvert.SerializeObject(_steps)); }

        public static IEnumerable<InstallTrackingItem> Initialize(Guid id, IEnumerable<InstallSetupStep> steps)
        {
            _id = id;
            _steps = steps.Select(s => new InstallTrackingItem { Name = s.Name }).ToList();
            Save();
            return _steps;
        }

        public static IEnumerable<InstallTrackingItem> GetStatus() { return _steps; }

        public static IEnumerable<InstallTrackingItem> InitializeFromFile(Guid id)
        {
            _id = id;
            var file = FileOf(id);
            _steps = File.Exists(file) ? JsonConvert.DeserializeObject<List<InstallTrackingItem>>(File.ReadAllText(file)) : new List<InstallTrackingItem>();
            return _steps;
        }

        public static void SetComplete(Guid id, string name, IDictionary<string, object> additionalData = null)
        {
            var step = _steps.FirstOrDefault(s => s.Name == name);
            if (step == null) return;
            step.IsComplete = true;
            if (additionalData != null) step.AdditionalData = additionalData;
            Save();
        }

        public static void Reset()
        {
            if (_id != Guid.Empty && File.Exists(FileOf(_id))) File.Delete(FileOf(_id));
            _steps = new List<InstallTrackingItem>();
        }
    }
}

namespace Umbraco.Web.Install.Controllers
{
    public class InstallApiController { }
}

namespace Umbraco.Web.Install.Models
{
    [Flags]
    public enum InstallationType { NewInstall = 1, Upgrade = 2 }

    public class InstallSetup
    {
        public Guid InstallId { get; set; } = Guid.NewGuid();
        public IEnumerable<InstallSetupStep> Steps { get; set; }
    }

    public abstract class InstallSetupStep
    {
        public string Name { get; set; }
        public abstract Type StepType { get; }
        public InstallationType InstallTypeTarget { get; set; }
        public bool PerformsAppRestart { get; set; }
    }

    public abstract class InstallSetupStep<T> : InstallSetupStep
    {
        public override Type StepType { get { return typeof(T); } }
        public abstract InstallSetupResult Execute(T model);
        public abstract bool RequiresExecution(T model);
    }

    public class InstallSetupResult
    {
        public IDictionary<string, object> SavedStepData { get; set; }
    }

    public class InstallInstructions
    {
        public Guid InstallId { get; set; }
        public IDictionary<string, JToken> Instructions { get; set; }
    }

    public class InstallProgressResultModel
    {
        public InstallProgressResultModel(bool processComplete, string stepCompleted, string nextStep)
        {
            ProcessComplete = processComplete;
            StepCompleted = stepCompleted;
            NextStep = nextStep;
        }

        public bool ProcessComplete { get; private set; }
        public string StepCompleted { get; private set; }
        public string NextStep { get; private set; }
    }

    public class InstallTrackingItem
    {
        public string Name { get; set; }
        public bool IsComplete { get; set; }
        public IDictionary<string, object> AdditionalData { get; set; }
    }
}
