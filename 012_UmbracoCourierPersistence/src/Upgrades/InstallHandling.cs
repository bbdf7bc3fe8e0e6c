using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Web;
using Umbraco.Web.Install;
using Umbraco.Web.Install.Controllers;
using Umbraco.Web.Install.Models;

namespace Umbraco.Courier.Persistence.Upgrades
{
    /// <summary>
    /// Carries the view and view model of an Umbraco install exception. Message is overridden
    /// because the message is never passed to the base constructor.
    /// </summary>
    internal class InstallException : Exception
    {
        private readonly string _message;
        public string View { get; private set; }
        public object ViewModel { get; private set; }

        public InstallException(string message, string view, object viewModel)
        {
            _message = message;
            View = view;
            ViewModel = viewModel;
        }

        public override string Message
        {
            get { return _message; }
        }
    }

    internal class StepError
    {
        public StepError(string stepName, string view, string message)
        {
            StepName = stepName;
            View = view;
            Message = message;
        }

        public string StepName { get; private set; }
        public string View { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>
    /// PerformUpgrade sets exactly one of Model, Exception or Error.
    /// </summary>
    internal class UpgradeStepResult
    {
        public InstallProgressResultModel Model { get; set; }
        public InstallException Exception { get; set; }
        public StepError Error { get; set; }
    }

    internal class UmbracoCoreUpgrader
    {
        private readonly InstallHelper _installHelper;

        public UmbracoCoreUpgrader(UmbracoContext umbracoContext)
        {
            _installHelper = new InstallHelper(umbracoContext);
        }

        /// <summary>
        /// Gets the steps to be processed for the upgrade
        /// </summary>
        /// <returns></returns>
        internal InstallSetup GetUpgradeSteps()
        {
            var steps = new List<InstallSetupStep>();
            
            //Only output the upgrade steps - since we cannot change the db schema at all,
            //non-upgrade steps are useless. This will return all previous install records
            //that apply and any upgrade records that apply.
            var upgradeSteps = _installHelper.GetAllSteps()
                .Where(x => x.InstallTypeTarget.HasFlag(InstallationType.Upgrade)).ToArray();

            steps.AddRange(upgradeSteps);

            // The tracker is seeded with these same steps under the new InstallId, which
            // PerformUpgrade later reads or reloads from file.
            var setup = new InstallSetup()
            {
                Steps = steps
            };

            // store setup status, for the backoffice to resume
            InstallStatusTracker.Initialize(setup.InstallId, upgradeSteps);

            return setup;
        }

        /// <summary>
        /// Performs Umbraco core upgrade
        /// </summary>
        /// <param name="installModel">The install model.</param>
        /// <returns></returns>
        internal UpgradeStepResult PerformUpgrade(InstallInstructions installModel)
        {
            // Each call executes at most one step and then returns, marking steps that need no
            // execution complete along the way. Only when no incomplete step remains is the
            // tracker reset and the final model returned.
            var status = InstallStatusTracker.GetStatus().ToArray();
            if (!status.Any()) // in case App restarted we need to pull the setup status from the file
            {
                status = InstallStatusTracker.InitializeFromFile(installModel.InstallId).ToArray();
            }

            // then, the queue...
            var queue = new Queue<InstallTrackingItem>(status.Where(x => x.IsComplete == false));

            while (queue.Count > 0)
            {

                InstallTrackingItem stepStatus = queue.Dequeue();
                // Single throws if a tracked name matches no registered step or more than one.
                InstallSetupStep step = _installHelper.GetAllSteps().Single(x => x.Name == stepStatus.Name);
                JToken instruction = null;
                
                // A step without an entry in the instructions receives null.
                if (installModel.Instructions.Any(x => x.Key == step.Name))
                {
                    instruction = installModel.Instructions[step.Name];
                }

                if (StepRequiresExecution(step, instruction) == false)
                {
                    InstallStatusTracker.SetComplete(installModel.InstallId, stepStatus.Name);
                }
                else
                {
                    try
                    {
                        InstallSetupResult result = ExecuteStep(step, instruction);
                        // The step is marked complete only after Execute succeeds, so a failing
                        // step stays incomplete and is retried on the next call.
                        InstallStatusTracker.SetComplete(installModel.InstallId, step.Name, result != null ? result.SavedStepData : null);

                        //Recursively check if the current step is performing an app restart and the next step is not
                        //and then set the return value accordingly so that JS logic can continue correctly
                        var returnVal = IterateNextRequiredStep(step, queue, installModel.InstallId, installModel);

                        return new UpgradeStepResult
                        {
                            Model = new InstallProgressResultModel(false, step.Name, returnVal)
                        };
                    }
                    catch (Exception e)
                    {
                        LogHelper.Error<InstallApiController>("An error occurred during installation step " + step.Name, e);
                        // Steps run through MethodInfo.Invoke, which wraps their exceptions;
                        // unwrapping exposes the step's own exception.
                        if (e is TargetInvocationException && e.InnerException != null)
                        {
                            e = e.InnerException;
                        }
                        // Umbraco install exceptions keep their view and model; anything else
                        // becomes a StepError with the "error" view.
                        var installEx = e as Umbraco.Web.Install.InstallException;
                        if (installEx != null)
                        {
                            return new UpgradeStepResult
                            {
                                Exception = new InstallException(e.Message, installEx.View, installEx.ViewModel)
                            };
                        }
                        return new UpgradeStepResult
                        {
                            Error = new StepError(step.Name, "error", e.Message)
                        };
                    }
                }
            }

            InstallStatusTracker.Reset();

            return new UpgradeStepResult
            {
                Model = new InstallProgressResultModel(true, "", "") //final step
            };
        }

        /// <summary>
        /// Returns the name of the next step to run, or an empty string when the queue is
        /// exhausted. Steps ahead that need no execution are dequeued and marked complete, and
        /// recursion depth is at most the queue length. For example, with queue [A, B] and A not
        /// required, A is completed and "B" is returned.
        /// </summary>
        private string IterateNextRequiredStep(InstallSetupStep current, Queue<InstallTrackingItem> queue, Guid installId, InstallInstructions installModel)
        {
            if (queue.Count > 0)
            {
                //next step:
                InstallTrackingItem next = queue.Peek();
                // When the current step restarts the app, the next step's name is returned without
                // checking whether it needs execution.
                InstallSetupStep step = _installHelper.GetAllSteps().Single(x => x.Name == next.Name);

                //if the current step is performing an app restart, return the next step's name
                if (current.PerformsAppRestart) { return step.Name; }

                JToken instruction = null;
                if (installModel.Instructions.Any(x => x.Key == step.Name))
                {
                    instruction = installModel.Instructions[step.Name];
                }

                if (StepRequiresExecution(step, instruction))
                {
                    return step.Name;
                }

                //the next one doesn't require execution so set it to complete and repeat
                queue.Dequeue();

                InstallStatusTracker.SetComplete(installId, step.Name);

                // The skipped step becomes current, so its PerformsAppRestart decides the next
                // check.
                return IterateNextRequiredStep(step, queue, installId, installModel);
            }

            return string.Empty;
        }

        /// <summary>
        /// Determines whether a step requires execution.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="instruction">The step instruction data (from install model instructions),
        /// or null if the step does not exist in the model instructions.</param>
        /// <returns>
        /// A value indicating whether the step requires execution.
        /// </returns>
        private bool StepRequiresExecution(InstallSetupStep step, JToken instruction)
        {
            //convert the step instructions to the type required by the step
            var stepInstructions = instruction == null ? null : instruction.ToObject(step.StepType);
            // Steps are held untyped, so the generic InstallSetupStep type is built at runtime to
            // reach RequiresExecution. The instruction JSON is first converted to the step's type.
            var stepType = typeof (InstallSetupStep<>).MakeGenericType(step.StepType);
            try
            {
                // Single throws if the type exposes RequiresExecution more than once.
                var methods = stepType.GetMethods().Single(x => x.Name == "RequiresExecution");
                return (bool)methods.Invoke(step, new[] {stepInstructions});
            }
            catch (Exception ex)
            {
                //catch all, so it's easier to identify which step fails
                LogHelper.Error<UmbracoCoreUpgrader>("Checking if step requires execution (" + step.Name + ") failed.", ex);
                // Rethrows with the original stack after logging the step name.
                throw;
            }
        }

        private InstallSetupResult ExecuteStep(InstallSetupStep step, JToken instruction)
        {
            //convert the step instructions to the type required by the step
            var stepInstructions = instruction == null ? null : instruction.ToObject(step.StepType);
            // Same reflective call as StepRequiresExecution. The result may be null, which the
            // caller handles when saving step data.
            var stepType = typeof(InstallSetupStep<>).MakeGenericType(step.StepType);
            try
            {
                var methods = stepType.GetMethods().Single(x => x.Name == "Execute");
                return (InstallSetupResult)methods.Invoke(step, new[] {stepInstructions});
            }
            catch (Exception ex)
            {
                //catch all, so it's easier to identify which step fails
                LogHelper.Error<InstallApiController>("Installation step " + step.Name + " failed.", ex);
                throw;
            }
        }
    }
}
