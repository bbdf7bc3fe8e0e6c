/*
 * Serves the back-office editor for a form's submitted entries. It renders the entries and export
 * dialog views and streams an export file. It also answers a query-string driven JSON endpoint
 * that deletes or approves a record, rebuilds stored record XML, or returns one page of records
 * for a DataTables grid. The incoming HiveId's inner value is cast to the form Guid. Each call
 * opens its own FormStorage, RecordStorage or RecordsViewer and disposes it as soon as the data it
 * needs has been read.
 */
using System;
using System.Collections.Generic;
using Umbraco.Framework;
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.Editors;
using Umbraco.Cms.Web.Models.ContentEditing;
using ContentModelMapper = Umbraco.Cms.Web.Models.Mapping.ContentModelMapper;
using UmbHelper = Umbraco.Cms.Web.Umbraco.UmbHelper;
using CultureInfo = System.Globalization.CultureInfo;
using Umbraco.Forms.Core.Common;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.MVC.Models;
using System.Web.Mvc;
using System.Text;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Data;
using System.Xml;
using System.Web;
using ClientDependency.Core;
using System.Xml.XPath;
using Umbraco.Cms.Web.Mvc.ActionFilters;
using Umbraco.Forms.Core.Attributes;

namespace Umbraco.Forms.MVC.Controllers.Editors
{
    [SupportClientNotifications]
    [Editor("402639EB-159E-453D-A685-4B9B8530430C")]
    public class EntriesEditorController : StandardEditorController
    {
        public EntriesEditorController(IBackOfficeRequestContext requestContext)
            : base(requestContext)
        {
        }

        public override ActionResult Edit(HiveId? id)
        {
            Mandate.ParameterNotEmpty(id, "id");
            var model = new EntriesEditorModel()
            {
                Id = id.Value,
                Guid = (Guid)id.Value.Value
            };
            return View("Edit", model);
        }

        public ActionResult ExportDialog(HiveId? id)
        {
            Mandate.ParameterNotEmpty(id, "id");
            var model = new EntriesExportDialogModel()
            {
                Id = id.Value,
            };
           return View("Export", model);
        }

        public ActionResult ExportWithSettingsDialog(HiveId? id, Guid ExportTypeId)
        {
            Mandate.ParameterNotEmpty(id, "id");
            var model = new EntriesExportDialogModel()
            {
                Id = id.Value,
                ExportTypeId = ExportTypeId
            };
            return View("Export", model);
        }

        public ActionResult Export(HiveId? id, Guid ExportTypeId)
        {
            Mandate.ParameterNotEmpty(id, "id");
            var fs = new FormStorage();
            // The form is read and the storage disposed before the export runs, so only the loaded
            // form object is used afterwards.
            var f = fs.GetForm((Guid)id.Value.Value);
            fs.Dispose();
            var m = new EntriesExportDialogModel()
            {
                Id = id.Value,
                ExportTypeId = ExportTypeId
            };
            var settings = new Dictionary<string, object>();
            // The export type gets an empty settings dictionary, so it runs with whatever defaults
            // it applies when no settings are given.
            m.ExportType.LoadSettings(settings);

            string file = "";

            var method = m.ExportType.GetType().GetMethod("Export");
            // The branch is taken only when the concrete export class itself declares a public
            // Export method. If Export is declared only on a base class, even an intermediate
            // subclass, DeclaringType differs and the export falls back to ExportForm.
            if (method != null && method.DeclaringType == m.ExportType.GetType())
            {
                // override found
                var rv = new RecordsViewer();
                var doc = new XmlDocument();
                var rs = rv.GetXmlRecords(f, doc);
                rv.Dispose();
                file = m.ExportType.Export(rs);
            }
            else
            {
                file = m.ExportType.ExportForm(f);
            }

            // Slashes are removed from the culture-dependent short date, but other separators such
            // as dots or dashes stay in the name. The form name is used unescaped in the
            // Content-Disposition header.
            var fileName = f.Name + "_" + DateTime.Now.ToShortDateString().Replace("/", "") + "_export." + m.ExportType.FileExtension;
            var data = Encoding.UTF8.GetBytes(file);

            Response.AddHeader("Content-Disposition", "attachment; filename=" + fileName);
            return File(data, "application/octet-stream");
        }

        public ContentResult GetRecords()
        {
            string json = string.Empty;

            var guid = Request.QueryString["guid"];
            var date = Request.QueryString["date"];
            var state = Request.QueryString["state"];
            var mode = Request.QueryString["mode"];
            var record = Request.QueryString["record"];

            // The default window starts 24 hours before now. If a date is given but fails to
            // parse, TryParse sets from to DateTime.MinValue, so records from any time match.
            DateTime from = DateTime.Now.Subtract(new TimeSpan(24, 00, 0));
            // A missing or malformed guid parameter throws here, before the mode is looked at, so
            // every mode needs a valid form guid.
            Guid id = new Guid(guid);
            FormState s = FormState.UnProcessed;

            if (!string.IsNullOrEmpty(date))
            {
                DateTime.TryParse(date, out from);
            }

            if (!string.IsNullOrEmpty(state))
            {
                // Enum.Parse throws ArgumentException for a name that is not in FormState, and it
                // also accepts numeric strings.
                var newState = Enum.Parse(typeof(FormState), state);
                if (newState != null)
                {
                    s = (FormState)newState;
                }
            }

            Guid recordGuid = new Guid();

            switch (mode)
            {
                // The delete, approve and debug_regen modes leave json empty, so the response is
                // an empty body marked as JSON.
                case "delete":
                    recordGuid = new Guid(record);
                    DeleteRecord(recordGuid);
                    break;
                case "approve":
                    recordGuid = new Guid(record);
                    ApproveRecord(recordGuid);
                    break;
                case "debug_regen":
                    // Regeneration works on all records of the form, so it reuses the form guid
                    // rather than the record parameter.
                    recordGuid = new Guid(guid);
                    RegenRecords(recordGuid);
                    break;
                default:
                    int currentPage = 1;
                    int pageSize = 10;
                    Sorting sortOrder = Sorting.DESC;

                    // A failed TryParse sets its target to 0 and overwrites the defaults of 10 and
                    // 1. DataTables sends iDisplayStart as a row offset, so for example start 20
                    // with length 10 passes startIndex 20 and length 10 to ReturnRecords.
                    int.TryParse(Request.QueryString["iDisplayLength"], out pageSize);
                    int.TryParse(Request.QueryString["iDisplayStart"], out currentPage);
                    // Only the exact lowercase value "asc" switches to ascending order; anything
                    // else keeps descending.
                    if (Request.QueryString["iSortDir_0"] == "asc")
                    {
                        sortOrder = Sorting.ASC;
                    }

                    json = ReturnRecords(id, from, s, currentPage, pageSize, sortOrder);
                    break;
            }

            return new ContentResult
                {
                    ContentType = "application/json",
                    Content = json,
                    ContentEncoding = Encoding.UTF8
                };
        }

        /// <summary>
        /// Looks up a recordset action provider by its Guid, loads each listed record through one
        /// RecordStorage, and runs the action on that list together with the form. Each string id
        /// must parse as a Guid, or the loop throws.
        /// </summary>
        private RecordActionStatus ExecuteRecordSetAction(Guid form, string[] recordIds, Guid action)
        {
            var providerAction = RecordsetActionTypeProviderCollection.Instance.GetProvider(action);
            var s = new FormStorage();
            var f = s.GetForm(form);
            s.Dispose();

            var selectedRecords = new List<Record>();
            var rs = new RecordStorage();
            foreach (var recordId in recordIds)
            {
                selectedRecords.Add(rs.GetRecord(new Guid(recordId)));
            }
            rs.Dispose();

            return providerAction.Execute(selectedRecords, f);
        }

        /// <summary>
        /// Single-record counterpart of the method above: it resolves a record action provider and
        /// runs it on one loaded record and its form.
        /// </summary>
        private RecordActionStatus ExecuteSingleRecordAction(Guid form, Guid recordId, Guid action)
        {
            var provider = RecordActionTypeProviderCollection.Instance.GetProvider(action);
            var fs = new FormStorage();
            var f = fs.GetForm(form);
            fs.Dispose();

            var rs = new RecordStorage();
            var simpleRecord = rs.GetRecord(recordId);
            rs.Dispose();

            return provider.Execute(simpleRecord, f);
        }

        private string ReturnRecords(Guid id, DateTime date, FormState state, int startIndex, int lenght, Sorting sortOrder)
        {
            var fs = new FormStorage();
            var f = fs.GetForm(id);
            fs.Dispose();

            var states = new List<FormState>();
            // The viewer takes a list of states, but this endpoint filters by exactly one.
            states.Add(state);

            var rv = new RecordsViewer();
            var xmlDoc = new XmlDocument();
            var xmlNode = rv.GetPagedXmlRecords(startIndex, lenght, -1, sortOrder, f, states, date, xmlDoc);
            rv.Dispose();

            var m = new Dictionary<string, object>();
            // The form's XML is handed to the stylesheet as the parameter "form", as a node-set
            // that selects its root.
            m.Add("form", f.ToXml(new XmlDocument()).CreateNavigator().Select("."));

            // Hosts running above Medium trust use the full datatables stylesheet, and all others
            // use the medium-trust variant. Both are resolved under Configuration.Path.
            if ((TrustLevelHelper.CurrentTrustLevel > AspNetHostingPermissionLevel.Medium))
            {
                return XsltHelper.TransformXML(xmlNode, Server.MapPath(Configuration.Path + "/xslt/datatables_json.xslt"), m);
            }
            else
            {
                return XsltHelper.TransformXML(xmlNode, Server.MapPath(Configuration.Path + "/xslt/DataTables_json_medtrust.xslt"), m);
            }
        }

        /// <summary>
        /// Rewrites the stored XML of every record of the form against the form's current
        /// definition, then writes the count straight to the response ahead of the empty JSON
        /// content.
        /// </summary>
        private void RegenRecords(Guid id)
        {
            var fs = new FormStorage();
            var f = fs.GetForm(id);
            fs.Dispose();

            var rs = new RecordStorage();
            var records = rs.GetAllRecords(id);
            foreach (var r in records)
            {
                rs.UpdateRecordXml(r, f);
            }
            rs.Dispose();

            Response.Write(records.Count.ToString() + " records has been regenerated");
        }

        private void ApproveRecord(Guid id)
        {
            var service = Service(id);
            if (service != null)
            {
                service.Approve();
                // The service is disposed only after the action has run. A null service means the
                // record was not found, and nothing is done.
                service.Dispose();
            }
        }

        private void DeleteRecord(Guid id)
        {
            var service = Service(id);
            if (service != null)
            {
                service.Delete();
                service.Dispose();
            }
        }

        private RecordService Service(Guid recordId)
        {
            var rs = new RecordStorage();
            var fs = new FormStorage();
            var r = rs.GetRecord(recordId);
            // The form is loaded from r.Form before the Id check, so a missing record still
            // triggers a form lookup.
            var f = fs.GetForm(r.Form);
            fs.Dispose();

            // An empty Id on the returned record means no stored record matched recordId.
            if (r.Id == Guid.Empty)
            {
                // A new record carrying only the requested id is passed to DeleteRecord. Callers
                // then receive null and skip approve or delete.
                r = Record.Create();
                r.Id = recordId;
                rs.DeleteRecord(r);
                rs.Dispose();

                return null;
            }

            rs.Dispose();

            var service = new RecordService(f, r);
            return service;
        }
    }
}
