/*
 * Serves the task manager page and exposes three static page methods that client script can call
 * to read the task queue state from the shared TaskManager singleton. GetCurrentTask builds fresh
 * TaskEntry objects from running tasks, adding a display name and a percentage. GetQueue and
 * GetProcessed hand back entries that TaskManager already holds, changing only their order or
 * collection type. Nothing is cached here, so each call reflects the singleton at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Services;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Collections;

namespace Umbraco.Courier.UI.Pages
{
    public class ViewTaskManager : Page
    {
        protected umbraco.uicontrols.UmbracoPanel pagePanel;
        protected PlaceHolder dialogPanel;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the exact lowercase string "true" switches to the dialog layout. Any other
            // value, or no query value, leaves both panels as the markup declares them.
            if (Request.QueryString["dialog"] == "true")
            {
                dialogPanel.Visible = true;
                pagePanel.Visible = false;
            }
            
        }

        /// <summary>
        /// WebMethod on a static page method together with ScriptMethod lets ASP.NET AJAX call it
        /// by POST and serialise the returned list as JSON.
        /// </summary>
        [WebMethod]
        [ScriptMethod]
        public static List<TaskManager.TaskEntry> GetCurrentTask()
        {
            var returnedValue = new List<TaskManager.TaskEntry>();

            // Running tasks are listed oldest first, by TimeStamp ascending.
            foreach (var rev in TaskManager.Instance.CurrentTasks.Values.OrderBy(x => x.TimeStamp))
            {
                var taskentry = new TaskManager.TaskEntry();
                if (rev != null)
                {
                    taskentry.State = rev.CurrentActivity;
                    // Replace removes every occurrence of "Task" in the type name, so a type named
                    // FooTask is shown as Foo.
                    taskentry.TaskType = rev.GetType().Name.Replace("Task", "");
                    taskentry.TimeStamp = rev.TimeStamp;
                    taskentry.UniqueId = rev.UniqueId;
                    taskentry.RevisionAlias = rev.RevisionAlias;
                    var revisionAlias = taskentry.RevisionAlias;
                    // Aliases that start with a double underscore are shown as the generic word
                    // "revision" in the friendly name.
                    if (revisionAlias.StartsWith("__"))
                        revisionAlias = "revision";
                    // TaskDescription is used as a composite format string, and the alias fills
                    // its {0} slot.
                    taskentry.FriendlyName = String.Format(rev.TaskDescription, revisionAlias);
                    // When there are no revision items the division is skipped, so Progress keeps
                    // its default value and no divide-by-zero result is produced.
                    if (rev.TotalRevisionItems > 0)
                    {
                        // Convert.ToInt32 rounds halves to even. For example, 3 of 8 items is 37.5
                        // and becomes 38, while 5 of 8 is 62.5 and becomes 62.
                        taskentry.Progress = Convert.ToInt32(((double)rev.CompletedRevisionItems / (double)rev.TotalRevisionItems) * 100);
                    }

                    returnedValue.Add(taskentry);
                }
            }

            return returnedValue;
        }

        [WebMethod]
        [ScriptMethod]
        public static List<TaskManager.TaskEntry> GetQueue()
        {
            // Queued entries come back as stored, newest first by tick count.
            var queued = TaskManager.Instance.QueuedTasks.Values.OrderByDescending(x => x.TimeStamp.Ticks).ToList();
         

            return queued;
        }

        [WebMethod]
        [ScriptMethod]
        public static List<TaskManager.TaskEntry> GetProcessed()
        {
            var taskProcessed = TaskManager.Instance.GetSuccessfulProcessedTasks();
            return taskProcessed.ToList();
        }
    }
}
