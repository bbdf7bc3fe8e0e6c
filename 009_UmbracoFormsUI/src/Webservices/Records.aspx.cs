/*
 * Serves the records grid of a form through request parameters. The mode parameter picks one path.
 * "delete" and "approve" act on one record. "debug_regen" rebuilds the stored XML of every record
 * of the form. Any other value returns a paged, sorted listing. That listing filters by one form
 * state and a start date, is rendered as JSON by an XSLT file, and has its tags stripped. Without
 * parameters the listing shows Approved records from the last 24 hours.
 */
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Interfaces;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.XPath;
using Umbraco.Forms.Data;
using umbraco.BasePages;
using System.Text.RegularExpressions;

namespace Umbraco.Forms.UI.Webservices {
    public partial class Records : UmbracoEnsuredPage {

        protected void Page_Load(object sender, EventArgs e) {            
            Response.ContentType = "text/html";

            var formGuid = Request["guid"];

            var date = Request["date"];

            var state = Request["state"];

            var mode = Request["mode"];

            var recordId = Request["record"];

            //Some default values - should probably be in the QueryString

            var fromDate = DateTime.Now.Subtract(new TimeSpan(24,0,0));

            // The guid parameter is parsed in every mode, so a missing or invalid value throws
            // before the mode is checked.
            var formId = new Guid(formGuid);

            var showState = FormState.Approved;

            // DateTime.TryParse sets fromDate to DateTime.MinValue when parsing fails. An
            // unparseable date therefore lists records from any date rather than from the last 24
            // hours.
            if (!string.IsNullOrEmpty(date))            
                DateTime.TryParse(date, out fromDate);

            if (!string.IsNullOrEmpty(state))
            {
                // Enum.Parse takes a member name or number, is case-sensitive, and throws
                // ArgumentException for an unknown name.
                object stateResult = Enum.Parse(typeof(FormState), state);
                if (stateResult != null)
                    showState = (FormState)stateResult;
            }

            Guid id = default(Guid);
			
			// Each action mode returns right away without writing anything. Only debug_regen and
			// the listing write a response body.
			switch (mode)
            {
                case "delete":
                    //delete record for the form with the specified guid
                     id = new Guid(recordId);
					DeleteRecord(id);
					return;                   
                case "approve":
                    //approve the saved record
                    id = new Guid(recordId);
					ApproveRecord(id);
					return;
                case "debug_regen":
                    id = new Guid(formGuid);
                    RegenRecords(id);
                    return;
                default:
					
                    int pageIndex = 1;
                    int pageSize = 10;
                    Sorting sort = Sorting.DESC;

                    // TryParse sets the value to 0 when a parameter is missing or not a number,
                    // replacing the defaults. Example: without iDisplayLength the page size is 0.
                    // iDisplayStart is a row offset and is passed on as the start index.
                    int.TryParse(Request["iDisplayLength"], out pageSize);
                    int.TryParse(Request["iDisplayStart"], out pageIndex);
                    
                    // Only the exact text "asc" sorts ascending. Anything else, including "ASC",
                    // keeps descending order.
                    if (Request["iSortDir_0"] == "asc")
                        sort = Sorting.ASC;	

                    ReturnRecords(formId, fromDate, showState, pageIndex, pageSize, sort);
                    
                    return;
            }            
        }

        private void ReturnRecords(Guid id, DateTime date, FormState state, int startIndex, int lenght, Sorting sortOrder) {
            
            var s = new FormStorage();
            var form = s.GetForm(id);
            s.Dispose();
            
            var filters = new List<FormState>();
            filters.Add(state);
            
            var service = new RecordsViewer();
            // A single-state filter list is passed, so only records in that state are returned.
            var records = service.GetPagedXmlRecords(startIndex, lenght, -1, sortOrder, form, filters, date, new XmlDocument());
            service.Dispose();
                        
            Dictionary<string, object> sortParameters = new Dictionary<string, object>();
            // The form's own XML is handed to the stylesheet as the "form" parameter.
            sortParameters.Add("form", form.ToXml(new XmlDocument()).CreateNavigator().Select("."));

            // The non-greedy pattern removes each tag-like run separately, so "<p>x</p>" becomes
            // "x" and only the stylesheet's text output is sent.
            Response.Write(Regex.Replace(XsltHelper.TransformXML(
                    records, Server.MapPath("../xslt/datatables_json.xslt"), sortParameters), "<.*?>", string.Empty));            
                        
        }

        /// <summary>
        /// Rewrites the stored XML of every record of the form against the current form definition,
        /// then writes how many records were processed.
        /// </summary>
        private void RegenRecords(Guid id) {

            var s = new FormStorage();
            var form = s.GetForm(id);
            s.Dispose();

            RecordStorage rs = new RecordStorage();

            List<Record> records = rs.GetAllRecords(id);

            foreach (Record record in records)
            {
                rs.UpdateRecordXml(record, form);                
            }
            rs.Dispose();

            Response.Write(records.Count.ToString() + " records has been regenerated");
        }

        /// <summary>
        /// Does nothing when Service returns null for a record that no longer exists.
        /// </summary>
        private void ApproveRecord(Guid id)
        {
            var service = Service(id);
            if (service != null)
            {
                service.Approve();
                service.Dispose();
            }
        }

        private void DeleteRecord(Guid id) {            
            var service = Service(id);
            if (service != null)
            {
                service.Delete();
                service.Dispose();
            }
        }

        
        /// <summary>
        /// Loads the record and its form. The form lookup uses rec.Form before the existence check
        /// runs. For a record that exists, the returned RecordService is disposed by the caller.
        /// </summary>
        private RecordService Service(System.Guid recordId)
        {        
            var recordStorage = new RecordStorage();

            var formStorage = new FormStorage();

            //Get our record from the datalayer		        
            var rec = recordStorage.GetRecord(recordId);

            //Get the form related to the record
            var form = formStorage.GetForm(rec.Form);

            formStorage.Dispose();
                        
            //if the record exist in xml, but not in the database, ie the record has been deleted on site.
            if (rec.Id == Guid.Empty)
            {
                // A placeholder carrying only the requested Id is built so DeleteRecord can remove
                // any remaining stored entry for that Id.
                rec = Record.Create();
                rec.Id = recordId;
                recordStorage.DeleteRecord(rec);
                recordStorage.Dispose();
                return null;
            }
            else
            {
                recordStorage.Dispose();
                return new RecordService(form, rec, true);
            }
        }    
    }
}
