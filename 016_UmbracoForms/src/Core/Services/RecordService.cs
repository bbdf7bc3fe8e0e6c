/*
 * Drives one entry through a form. Open creates and optionally stores a record, Resume reloads its
 * values into the form's fields, and NextPage and PreviousPage collect the current page's posted
 * values and move between pages sorted by SortOrder. The last NextPage calls Submit, which stores
 * the record, inserts it into the form's data source, runs workflows and then approves it or
 * leaves it waiting. Form, Record and CurrentPage are state that each step reads and updates, so
 * Open or a constructor taking a record must come first. Each public step raises one of the static
 * events, shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Extensions;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Core.Services
{
    /// <summary>Fills in and submits a form: open/resume a record, page through, submit (stored with its values,
    /// data source insert, workflows), approve, delete; raises the record events.</summary>
    public class RecordService : IDisposable
    {
        private readonly RecordStorage _recordStorage;
        private readonly WorkflowService _workflowService;
        private bool _useCookie;

        public static event EventHandler<RecordEventArgs> RecordOpened;
        public static event EventHandler<RecordEventArgs> RecordResumed;
        public static event EventHandler<RecordEventArgs> RecordPartiallySubmitted;
        public static event EventHandler<RecordEventArgs> RecordSubmitted;
        public static event EventHandler<RecordEventArgs> RecordApproved;
        public static event EventHandler<RecordEventArgs> RecordDeleted;

        public RecordService(RecordStorage recordStorage, WorkflowService workflowService)
        {
            _recordStorage = recordStorage;
            _workflowService = workflowService;
        }

        public RecordService(Form form, bool useCookie) : this(new RecordStorage(), new WorkflowService())
        {
            Form = form;
            _useCookie = useCookie;
        }

        public RecordService(Form form, Record record, bool useCookie) : this(form, useCookie)
        {
            Record = record;
        }

        public RecordService(Record record, bool useCookie) : this(record.GetForm(), record, useCookie) { }

        public Form Form { get; private set; }
        public Record Record { get; private set; }
        public Page CurrentPage { get; private set; }
        public bool EditMode { get; set; }

        /// <summary>
        /// The list is rebuilt and sorted on each access; IndexOf then looks CurrentPage up in that
        /// fresh list and gives -1 if it is not among the form's pages.
        /// </summary>
        private List<Page> Pages { get { return Form.Pages.OrderBy(p => p.SortOrder).ToList(); } }
        /// <summary>
        /// With no current page both flags are true, so NextPage submits at once; with 3 pages,
        /// index 0 is the first page and index 2 the last.
        /// </summary>
        public bool OnFirstPage { get { return CurrentPage == null || Pages.IndexOf(CurrentPage) <= 0; } }
        public bool OnLastPage { get { return CurrentPage == null || Pages.IndexOf(CurrentPage) == Pages.Count - 1; } }

        /// <summary>A new record on the first page; stored when the form stores records; the resume cookie when asked.</summary>
        public void Open(bool useCookie)
        {
            _useCookie = useCookie;
            var http = HttpContext.Current;
            Record = Record.Create();
            Record.Form = Form.Id;
            Record.IP = http != null ? http.Request.UserHostAddress : null;
            var pageContext = umbraco.presentation.UmbracoContext.Current;
            Record.UmbracoPageId = pageContext != null ? pageContext.PageId ?? 0 : 0;
            var member = http != null ? http.GetUserSafe() : null;
            Record.MemberKey = member != null ? member.ProviderUserKey : null;
            _recordStorage.BuildRecord(Record, Form);
            CurrentPage = Pages.FirstOrDefault();
            Record.CurrentPage = CurrentPage != null ? CurrentPage.Id : Guid.Empty;
            // Store persists only when the form keeps records locally; otherwise nothing is
            // written here.
            Store();
            if (useCookie && http != null)
                http.Response.Cookies.Add(new HttpCookie(GetCookieReference(Form), Record.Id.ToString()) { Expires = DateTime.Now.AddHours(1) });
            Raise(RecordOpened, Record.State);
        }

        /// <summary>
        /// A stored page id that matches no page gives FindIndex -1, which Math.Max turns into the
        /// first page.
        /// </summary>
        public void Resume() { Resume(Math.Max(0, Pages.FindIndex(p => p.Id == Record.CurrentPage))); }

        /// <summary>Back on the page, with the stored values in the fields; in edit mode the entry is reopened there.</summary>
        public void Resume(int pageIndex)
        {
            // An index out of range, including a negative one, falls back to the first page.
            CurrentPage = Pages.ElementAtOrDefault(pageIndex) ?? Pages.FirstOrDefault();
            foreach (var field in Form.AllFields)
            {
                var rf = Record.GetRecordField(field.Id);
                // ToList copies the stored values so edits to the field do not change the record;
                // fields without stored values are reset to an empty list.
                field.Values = rf != null ? rf.Values.ToList() : new List<object>();
            }
            if (EditMode)
            {
                // Reopening in edit mode marks the entry partially submitted again and stores the
                // page it resumed on.
                Record.State = FormState.PartiallySubmitted;
                Record.CurrentPage = CurrentPage != null ? CurrentPage.Id : Guid.Empty;
                Store();
            }
            Raise(RecordResumed, Record.State);
        }

        /// <summary>Takes the posted values of the current page, stores them; on the last page submits.</summary>
        public void NextPage()
        {
            // Values are taken before leaving the page, so the last page's answers are in the
            // record when Submit runs.
            CollectValues();
            if (OnLastPage)
            {
                Submit();
                return;
            }
            CurrentPage = Pages[Pages.IndexOf(CurrentPage) + 1];
            Record.CurrentPage = CurrentPage.Id;
            Record.Updated = DateTime.Now;
            Store();
            Raise(RecordPartiallySubmitted, Record.State);
        }

        public void PreviousPage()
        {
            CollectValues();
            // On the first page the page stays the same, but the values are still collected and
            // stored.
            if (!OnFirstPage) CurrentPage = Pages[Pages.IndexOf(CurrentPage) - 1];
            Record.CurrentPage = CurrentPage != null ? CurrentPage.Id : Guid.Empty;
            Store();
            Raise(RecordPartiallySubmitted, Record.State);
        }

        private void CollectValues()
        {
            if (CurrentPage == null) return;
            var http = HttpContext.Current != null ? new HttpContextWrapper(HttpContext.Current) : null;
            foreach (var field in CurrentPage.FieldSets.SelectMany(fs => fs.Fields))
            {
                var type = field.FieldType;
                // Fields whose type is unknown or not rendered are skipped and keep any values the
                // record already holds.
                if (type == null || !type.Rendered) continue;
                var rf = Record.GetRecordField(field.Id);
                // A record field is created on the first answer, and assigning Field also sets its
                // FieldId.
                if (rf == null) Record.RecordFields[field.Id] = rf = new RecordField { Key = Guid.NewGuid(), Record = Record.Id, Field = field };
                rf.Values = type.ProcessValue(http);
            }
        }

        /// <summary>Submitted (stored with its XML row, data source insert, Submitted workflows), then approved or left waiting.</summary>
        public void Submit()
        {
            // Order matters: the record is stored as Submitted before the data source insert and
            // the Submitted workflows, and only then is it approved or put into
            // WaitingForApproval.
            Record.State = FormState.Submitted;
            Record.Updated = DateTime.Now;
            Store();
            if (Form.DataSource != Guid.Empty)
            {
                // The data source insert runs even when the form does not store records locally.
                using (var storage = new DataSourceStorage())
                {
                    var ds = storage.GetDataSource(Form.DataSource);
                    if (ds != null && ds.Type != null)
                    {
                        ds.Type.LoadSettings(ds);
                        ds.Type.InsertRecord(Record);
                    }
                }
            }
            // Editing an entry does not rerun the Submitted workflows, though Approve below still
            // runs the Approved ones.
            if (!EditMode) _workflowService.ExecuteWorkflows(Record, Form, FormState.Submitted);
            Raise(RecordSubmitted, FormState.Submitted);
            if (Form.ManualApproval)
            {
                Record.State = FormState.WaitingForApproval;
                Store();
            }
            else Approve();
            if (_useCookie) ClearCookies(Form);
        }

        public void Approve() { Approve(Record, Form); }

        public void Approve(Record record, Form form)
        {
            // Replacing Record and Form lets Store and Raise act on the given pair; Approve()
            // passes the service's own.
            Record = record;
            Form = form;
            record.State = FormState.Approved;
            record.Updated = DateTime.Now;
            Store();
            _workflowService.ExecuteWorkflows(record, form, FormState.Approved);
            Raise(RecordApproved, FormState.Approved);
        }

        public void Delete() { Delete(Record, Form); }

        public void Delete(Record record, Form form)
        {
            Record = record;
            Form = form;
            // Workflows run before the record is removed, so they still see it; DeleteRecord is
            // called whatever StoreRecordsLocally says.
            _workflowService.ExecuteWorkflows(record, form, FormState.Deleted);
            _recordStorage.DeleteRecord(record);
            Raise(RecordDeleted, FormState.Deleted);
        }

        private void Store()
        {
            if (Form.StoreRecordsLocally) _recordStorage.InsertRecord(Record, Form);
        }

        private void Raise(EventHandler<RecordEventArgs> handler, FormState state)
        {
            if (handler != null) handler(this, new RecordEventArgs(Record, Form, state));
        }

        /// <summary>"contour_" + page id + "_" + form id.</summary>
        public static string GetCookieReference(Form form)
        {
            var context = umbraco.presentation.UmbracoContext.Current;
            // Page 1050 and form id F give "contour_1050_F"; with no page context the page part is
            // 0.
            return "contour_" + (context != null ? context.PageId ?? 0 : 0) + "_" + form.Id;
        }

        public static void ClearCookies(Form form)
        {
            var http = HttpContext.Current;
            // An expiry in the past makes the browser drop the cookie; the name includes the
            // current page id, so it matches the cookie set by Open only on that same page.
            if (http != null) http.Response.Cookies.Add(new HttpCookie(GetCookieReference(form), "") { Expires = DateTime.Now.AddDays(-1) });
        }

        public void Dispose() { }
    }
}
