/*
 * Drives Courier UI pages and dialogs outside the page framework, invoking their non-public
 * members by reflection on a request from UiSite. Tests capture the tasks added to the task
 * manager while an action runs, then check the queued transfer or extraction task and the
 * redirect. The licence test checks that a failed OnLoad is routed by Page_Error to the licence
 * error page, with the original URL as referer.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Web;
using System.Web.UI.WebControls;
using Umbraco.Courier.Core;
using Umbraco.Courier.UI.Dialogs;
using CompareRevision = Umbraco.Courier.UI.Pages.CompareRevision;
using ViewRevisions = Umbraco.Courier.UI.Pages.ViewRevisions;
using Umbraco.Courier.UI.Tasks;
using Umbraco.Licensing.Exceptions;
using Xunit;

namespace Umbraco.Courier.UI.Tests
{
    [Collection("ui")]
    public class PageTests
    {
        public PageTests(UiSite site) { }

        /// <summary>The tasks the action adds to the task manager (they run in the background).</summary>
        private static List<TaskManager.TaskEntry> Added(Action action)
        {
            var added = new List<TaskManager.TaskEntry>();
            // Subscribes only for the duration of the action; the finally unsubscribes even if it
            // throws, so later tests' tasks are not collected here.
            EventHandler<TaskEntryEventArgs> handler = (s, e) => added.Add(e.Task);
            TaskManager.Instance.Added += handler;
            try { action(); }
            finally { TaskManager.Instance.Added -= handler; }
            return added;
        }

        /// <summary>Calls a page's member as the page framework does (SetContext: the request it serves).</summary>
        private static void Call(object page, string method, params object[] args)
        {
            try { page.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(page, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        [Fact]
        public void The_transfer_dialog_queues_a_transfer_to_the_chosen_location_and_opens_the_task_manager()
        {
            var dialog = new transferRevision { Revision = "not-here" };
            var request = UiSite.Request("/umbraco/plugins/courier/dialogs/transferRevision.aspx?revision=not-here&repo=&folder=&enc=");
            Call(dialog, "SetContext", request);
            HttpContext.Current = null;
            var locations = new DropDownList();
            locations.Items.Add(new ListItem("Second environment", "env2") { Selected = true });
            // Sets the dialog's location drop-down, whose selected value env2 is the chosen
            // location.
            typeof(transferRevision).GetField("ddRepo", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dialog, locations);

            var task = Assert.Single(Added(() => Call(dialog, "inittransfer", null, EventArgs.Empty)));
            Assert.Equal("Umbraco.Courier.Core.Tasks.TransferTask", task.TaskType);
            Assert.Equal("not-here", task.RevisionAlias);
            Assert.Equal(302, request.Response.StatusCode);
            // The redirect opens the task manager as a dialog on the queued task's id.
            Assert.EndsWith("/umbraco/plugins/courier/pages/ViewTaskManager.aspx?dialog=true&taskId=" + task.UniqueId, request.Response.RedirectLocation);
        }

        [Fact]
        public void Deploy_of_the_compare_page_queues_an_extraction_of_the_revision()
        {
            // Saves a revision under the alias to-install for Deploy to act on.
            Assert.True(new RevisionTasks { Alias = "to-install" }.Save());
            UiSite.Request("/umbraco/plugins/courier/pages/compareRevision.aspx/Deploy");

            string id = null;
            // Deploy returns the id of the task it queues, which is checked against the task
            // captured from the Added event.
            var task = Assert.Single(Added(() => id = CompareRevision.Deploy("to-install", "", "")));
            Assert.Equal(id, task.UniqueId.ToString());
            Assert.Equal("Umbraco.Courier.Core.Tasks.ExtractionTask", task.TaskType);
            Assert.Equal("to-install", task.RevisionAlias);
        }

        [Fact]
        public void Without_a_valid_licence_a_gated_page_ends_its_load_on_the_licence_error_page()
        {
            var page = new ViewRevisions();
            var request = UiSite.Request("/umbraco/plugins/courier/pages/viewRevisions.aspx?action=delete&actionRevisions=a");
            Call(page, "SetContext", request);

            var error = Assert.Throws<InvalidLicenseException>(() => Call(page, "OnLoad", EventArgs.Empty));
            // The error is added to the request before Page_Error runs; Page_Error then redirects,
            // with the page's URL encoded as the referer.
            request.AddError(error);
            HttpContext.Current = null;
            Call(page, "Page_Error", page, EventArgs.Empty);

            Assert.Equal(302, request.Response.StatusCode);
            Assert.EndsWith("/umbraco/plugins/courier/pages/LicenseError.aspx?referer=" + HttpUtility.UrlEncode("/umbraco/plugins/courier/pages/viewRevisions.aspx?action=delete&actionRevisions=a"),
                request.Response.RedirectLocation);
            // Remove both returns the error cached under CourierAppError and clears that entry.
            Assert.Same(error, HttpRuntime.Cache.Remove("CourierAppError"));
        }
    }
}
