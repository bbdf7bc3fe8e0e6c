/*
 * Deletes a stored workflow, given its Guid as a string, and reports whether storage removed it.
 */
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;
using System;
using System.ComponentModel;
using System.Web.Script.Services;
using System.Web.Services;

namespace UmbracoContour.Webservices
{
    /// <summary>
    /// Script service of the workflows page (DeleteWorkFlow in its client script)
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    [ScriptService]
    public class Workflows : System.Web.Services.WebService
    {
        [WebMethod]
        [ScriptMethod]
        public bool DeleteWorkflow(string guid)
        {
            WorkflowStorage wfs = new WorkflowStorage();
            // A malformed or null guid string makes the Guid constructor throw, so the call fails
            // before anything is deleted.
            Workflow w = wfs.GetWorkflow(new Guid(guid));
            // The storage's own result is passed straight back to the client script.
            bool deleted = wfs.DeleteWorkflow(w);
            wfs.Dispose();
            return deleted;
        }
    }
}
