/*
 * Streams an uploaded file to the browser as a download when the file query value is present. The
 * requested name is appended to the configured upload storage directory and resolved to a full
 * path. The file is served only if that path still lies under the directory and the file exists;
 * otherwise the response carries no file.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Umbraco.Forms.UI.Pages
{
    public partial class FileProxy : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request["file"] != null)
            {
                string storageDirectory = Config.GetSetting("UploadStorageDirectory");
                string baseDir = System.IO.Path.GetFullPath(Server.MapPath(storageDirectory));
                // The trailing separator stops the prefix test below from matching a sibling
                // folder whose name merely starts with the same text, such as uploads2 against
                // uploads.
                if (!baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    baseDir += System.IO.Path.DirectorySeparatorChar;
                string path = System.IO.Path.GetFullPath(Server.MapPath(storageDirectory + Request["file"]));
                if (!path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    return;
                System.IO.FileInfo fi = new System.IO.FileInfo(path);
                if (fi.Exists)
                {
                    Response.Clear();
                    Response.AddHeader("Content-Disposition", "attachment; filename=" + fi.Name);
                    Response.AddHeader("Content-Length", fi.Length.ToString());
                    Response.ContentType = "application/octet-stream";
                    Response.WriteFile(path);
                }
            }
        }

    }
}
