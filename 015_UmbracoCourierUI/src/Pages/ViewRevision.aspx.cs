/*
 * Code-behind for a back-office page that shows one stored revision, chosen by the "revision"
 * query value, and offers downloads and an upload for it. Page_Load counts the revision's item and
 * resource files and shows a result message chosen by the "from" parameter. The click handlers zip
 * the revision, export its extraction graph as XML or as a mind map, or replace the revision with
 * an uploaded zip. Page_Load and each click handler first check the name with IsRevisionFolder,
 * which keeps the resolved path inside the revisions root. Generated files are streamed through
 * DownloadFile and then deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Services;
using System.Web.Services;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Storage;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.RepositoryProviders.NetworkshareProvider;
using System.Text;

namespace Umbraco.Courier.UI.Pages
{
    public partial class ViewRevision : CourierBaseLicensedPage
    {
        /// <summary>
        /// Set in Page_Load on every request, including postbacks, because it is assigned before
        /// the IsPostBack check; the click handlers run after Page_Load and read it.
        /// </summary>
        private string _revisionPath;

        protected void Page_Load(object sender, EventArgs e)
        {
            string revisionFolder = Request.QueryString["revision"];
            _revisionPath = umbraco.IO.IOHelper.MapPath(Settings.revisionsPath + "/" + revisionFolder);

            // Counting and messages happen only on the first load, not on postbacks.
            if (!String.IsNullOrEmpty(Request.QueryString["revision"]) && IsRevisionFolder(revisionFolder))
            {
                if (!IsPostBack)
                {
                    try
                    {
                        string resourcePath = Path.Combine(_revisionPath, Settings.ResourcesFolderName);
                        int revisions = 0;
                        int resourceFiles = 0;
                        if (Directory.Exists(_revisionPath))
                        {
                            // Counts files with the revision extension anywhere below the revision
                            // folder. If the resources subfolder is absent, the next GetFiles
                            // throws and the empty catch skips the rest of this setup, leaving the
                            // labels unset.
                            revisions = Directory.GetFiles(_revisionPath, "*." + Settings.fileExt, SearchOption.AllDirectories).Count();
                            resourceFiles = Directory.GetFiles(resourcePath, "*.*",SearchOption.AllDirectories).Count();
                        }
                        ResourceCountValue.Text = resourceFiles.ToString();
                        RevisionCountValue.Text = revisions.ToString();
                        // With no items there is nothing to zip, so the download panel is hidden.
                        if (revisions == 0) pp_download.Visible = false;

                        // Request.Params also searches form, cookie and server values; the upload
                        // handler's redirect supplies "uploadPackage" through the query string.
                        if (Request.Params["from"] == "package")
                        {
                            // The path is HTML-encoded before it goes into the message markup.
                            DisplayActionMessage("Packaging was successfull", revisions + " items packaged to directory: " + Server.HtmlEncode(_revisionPath));
                        }

                        if (Request.Params["from"] == "uploadPackage")
                        {
                            DisplayActionMessage("Package upload successfull", revisions + " items uploaded from page to directory: " + Server.HtmlEncode(_revisionPath));
                        }

                        if (Request.Params["from"] == "deploy")
                        {
                            DisplayActionMessage("Package deploy successfull", "Revision was successfully deployed to this umbraco instance.");
                        }

                        lt_revisionName.Text = revisionFolder;
                        panel.Text = "Revision: " + revisionFolder;
                        NamePanel.Text = "Revision: " + revisionFolder;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Example: with the root resolving to ...\revisions\, the name "a" resolves to
        /// ...\revisions\a and passes. "..\x" resolves beside the root, and "." resolves to the
        /// root without a trailing separator, so both fail. Appending exactly one separator to the
        /// root keeps a sibling such as ...\revisions2 from matching by prefix. Names that
        /// GetFullPath or MapPath reject return false.
        /// </summary>
        private static bool IsRevisionFolder(string revisionFolder)
        {
            if (String.IsNullOrEmpty(revisionFolder))
                return false;
            try
            {
                var basePath = Path.GetFullPath(umbraco.IO.IOHelper.MapPath(Settings.revisionsPath))
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(umbraco.IO.IOHelper.MapPath(Settings.revisionsPath + "/" + revisionFolder));
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the title both in the client speech bubble and in the result pane, and makes the
        /// pane visible.
        /// </summary>
        private void DisplayActionMessage(string title, string message)
        {
            ClientTools.ShowSpeechBubble(umbraco.BasePages.BasePage.speechBubbleIcon.success, title, message);
            ActionResultPane.Visible = true;
            ActionResultPane.Text = title;
            ActionResultMessage.Text = message;
        }

        /// <summary>
        /// The checks form an else-if chain, so only the first failing one is reported.
        /// </summary>
        protected void UploadPackageButton_Click(object sender, EventArgs e)
        {
            UpDownErrorMessages.Text = "";
            if (!UploadPackageField.HasFile)
            {
                UpDownErrorMessages.Text += "<span style=\"color:red\">- No file was selected</span><br/>";
            }
            else if(!UploadPackageField.PostedFile.FileName.EndsWith(".zip",StringComparison.OrdinalIgnoreCase))
            {
                UpDownErrorMessages.Text += "<span style=\"color:red\">- Only files with the extension .zip can be used for uploading packages.</span><br/>";
            }
            else if (!IsRevisionFolder(Request.QueryString["revision"]))
            {
                UpDownErrorMessages.Text += "<span style=\"color:red\">- The revision name is not valid.</span><br/>";
            }
            else 
            {
                try
                {
                    string revisionFolder = Request.QueryString["revision"];
                    using (var ctx = new ExecutionContext())
                    using (var storage = new RevisionStorage(ctx))
                    {
                        var provider = new PackagedNetworkShareProvider();
                        // The upload is read into a revision before the old folder is deleted, so
                        // a package that fails to load leaves the existing revision in place.
                        var revision = provider.GetRevision(revisionFolder, UploadPackageField.FileContent);
                        // The revision's mapped folder, so the old revision is cleared before the upload.
                        if (Directory.Exists(_revisionPath))
                            Directory.Delete(_revisionPath, true);
                        
                        // Saves into the now-removed folder's location under the same revision
                        // name.
                        storage.Save(revision, revisionFolder);
                    }
                }
                catch (Exception ex)
                {
                    // Returning here skips the redirect, so the error stays visible on this page.
                    UpDownErrorMessages.Text += "<span style=\"color:red\">An exception occurred while trying to load the package:<br/>" + ex.Message + "</span><br/>";
                    return;
                }

                // The redirect reloads the page, so Page_Load recounts the files and shows the
                // upload message.
                Response.Redirect("ViewRevision.aspx?revision=" + Request.QueryString["revision"] + "&from=uploadPackage");
            }
        }

        protected void ArchiveDownloadClick(object sender, EventArgs e)
        {
            string revision = Request.QueryString["revision"];
            if (!IsRevisionFolder(revision))
                return;
            string path = umbraco.IO.IOHelper.MapPath(Settings.revisionsPath + "/" + revision);

            using (var ctx = new ExecutionContext())
            using (var revisionStorage = new RevisionStorage(ctx))
            {
                // A fresh GUID names the loaded revision and its zip, so concurrent downloads of
                // the same revision write different temp files.
                var id = Guid.NewGuid().ToString();
                var rev = revisionStorage.GetFromDirectory(id, path);

                // Zips are written to the _temp folder below the root path, which is created on
                // first use.
                var provider = new PackagedNetworkShareProvider {Path = umbraco.IO.IOHelper.MapPath(Settings.rootPath + "/_temp")};

                if (!Directory.Exists(provider.Path))
                    Directory.CreateDirectory(provider.Path);

                provider.CommitRevision(rev);

                // The handler reads the archive from this path, named after the GUID.
                var file = Path.Combine(provider.Path, id + ".zip");

                // DownloadFile ends the response, which in classic ASP.NET raises a
                // ThreadAbortException; the finally block still deletes the temp file.
                try
                {
                    DownloadFile(revision + ".zip", file, "application/zip");
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        protected void CreateGraphClick(object sender, EventArgs e)
        {
            if (!IsRevisionFolder(Request.QueryString["revision"]))
                return;
            // Both repositories passed to the extraction come from the default repository
            // provider; the extraction is built for the revision name in the query string.
            using (var ctx = new ExecutionContext())
            using (var manager = new Core.Extraction.RevisionExtraction(ctx, new Repository(RepositoryProviderCollection.Instance.GetDefault(ctx)), new Repository(RepositoryProviderCollection.Instance.GetDefault(ctx)), Request.QueryString["revision"]))
            {
                var directoryToOutput = Path.Combine(_revisionPath, Settings.ResourcesFolderName);
                var filePath = Path.Combine(directoryToOutput, "graph.xml");
                // The resources folder may be absent, so it is created before the graph file is
                // saved into it.
                if (!Directory.Exists(directoryToOutput))
                    Directory.CreateDirectory(directoryToOutput);
                manager.ExtractionGraph.ToXml().Save(filePath);

                try
                {
                    DownloadFile("graph.xml", filePath, "text/xml");
                }
                finally
                {
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Same flow as CreateGraphClick, but the graph is written as a mind map file instead of
        /// XML.
        /// </summary>
        protected void CreateMindMapClick(object sender, EventArgs e)
        {
            if (!IsRevisionFolder(Request.QueryString["revision"]))
                return;
            using (var ctx = new ExecutionContext())
            using (var manager = new Core.Extraction.RevisionExtraction(ctx, new Repository(RepositoryProviderCollection.Instance.GetDefault(ctx)), new Repository(RepositoryProviderCollection.Instance.GetDefault(ctx)), Request.QueryString["revision"]))
            {
                var directoryToOutput = Path.Combine(_revisionPath, Settings.ResourcesFolderName);
                var filePath = Path.Combine(directoryToOutput, "mindmap.bmd");
                if(!Directory.Exists(directoryToOutput))
                    Directory.CreateDirectory(directoryToOutput);

                manager.ExtractionGraph.ToMindmap().Save(filePath);

                try
                {
                    DownloadFile("mindmap.bmd", filePath, "application/bmd");
                }
                finally
                {
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Buffers the whole file in memory, then sends it as an attachment. Any failure while
        /// reading or writing replaces the body with a plain error text. Response.End runs on both
        /// paths, so nothing after a call to this method runs in that request.
        /// </summary>
        public static void DownloadFile(string filename, string filepath, string contentType)
        {
            try
            {
                var fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read);
                var bBuffer = new byte[(int)fs.Length];

                fs.Read(bBuffer, 0, (int)fs.Length);					
                fs.Close();

                HttpContext.Current.Response.ContentType = contentType;	
                // The name is URL-encoded as UTF-8, so "my revision.zip" becomes
                // "my+revision.zip".
                HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(filename, Encoding.UTF8));
                HttpContext.Current.Response.BinaryWrite(bBuffer);
            }
            catch
            {
                HttpContext.Current.Response.ContentType = "text/html";
                HttpContext.Current.Response.Write("Downloading Error!");
            }
            HttpContext.Current.Response.End();
        }

        
        /// <summary>
        /// Exposed as an ASP.NET AJAX page method: it builds the extraction graph for the given
        /// revision name and returns the text from ToJSON.
        /// </summary>
        [ScriptMethod]
        [WebMethod]
        public static string RevisionAsJson(string revisionFolder)
        {
            using (var ctx = new ExecutionContext())
            using (var manager = new Core.Extraction.RevisionExtraction(ctx, new Repository(RepositoryProviderCollection.Instance.GetDefault(ctx)), new Repository(RepositoryProviderCollection.Instance.GetDefault(ctx)), revisionFolder))
            {
                return manager.ExtractionGraph.ToJSON();
            }
        }

    }
}
