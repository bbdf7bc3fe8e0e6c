/*
 * Runs Courier's install steps on the control's first request and reports the outcome of each. The
 * five InstallHelper calls each sit in their own try/catch, so a failing step records a red
 * message with the exception text, sets the error flag and lets the later steps run. The flag only
 * chooses the header. After the steps the AppDomain is unloaded so the application restarts. The
 * addLocation and skipLocation postback handlers then optionally add a repository for an entered
 * domain to the Courier settings file.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Courier.UI.Application;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.UI.Usercontrols
{
    public class Installer : UserControl
    {
        protected global::umbraco.uicontrols.Feedback fb1;
        protected PlaceHolder ph;
        protected Literal header;
        protected Literal status;
        protected TextBox tb_domain;
        protected PlaceHolder done;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                InstallHelper installer = new InstallHelper();
                bool error = false;

               
                // Each step's result starts as its success message and is replaced only if that
                // step throws.
                string tableResult = "Created db table";
                try
                {
                    
                    // If the table already exists, creation is skipped and reported rather than
                    // attempted.
                    if (installer.DatabaseTableExists())
                    {
                        tableResult = "Skipped creating db table - it already exists";
                    }
                    else
                    {
                        installer.InstallDatabase();
                    }
                }
                catch (Exception ex)
                {
                    error = true;
                    tableResult = "<span style='color: red;'>Db table could not be created</span> + <br/><small>" + ex + "</small>";
                    
                }


                string layoutResult = "Added dashboard to Courier application";
                try
                {
                    installer.AddDashboard();
                }
                catch (Exception ex)
                {
                    layoutResult = "<span style='color: red;'>Dashboard could not be installed</span> + <br/><small>" + ex + "</small>";
                    error = true;
                }

                string treeResult = "Updated ui.xml";
                try
                {
                    installer.UpdatUIxml();
                }
                catch (Exception ex)
                {
                    error = true;
                    treeResult = "<span style='color: red;'>ui.xml could not be updated</span> + <br/><small>" + ex + "</small>";
                }

                string languageResult = "Updated english language file with Courier keys";
                try
                {
                    installer.UpdateLanguageKeys();
                }
                catch (Exception ex)
                {
                    error = true;
                    languageResult = "<span style='color: red;'>English language file could not be updated</span> + <br/><small>" + ex + "</small>";
                }

                string accessResult = "Current user has been granted access to the Courier section";
                try
                {
                    installer.GiveCurrentUserAccess();
                }
                catch (Exception ex)
                {
                    error = true;
                    accessResult = "<span style='color: red;'>Could not add the user to the Courier section</span> + <br/><small>" + ex + "</small>";
                }

                header.Text = "Umbraco Courier has been installed";
                if (error)
                {
                    header.Text = "Umbraco Courier Installer encountered some errors";
                   
                }

                // HttpRuntime.UnloadAppDomain shuts the application down and ASP.NET restarts it
                // on the next request. The installed dashboard, ui.xml and language changes are
                // then read freshly, and the current response still completes.
                System.Web.HttpRuntime.UnloadAppDomain();

                // The list order is table, ui.xml, dashboard, language, access, which differs from
                // the order the steps ran, where the dashboard came before ui.xml.
                status.Text = String.Format(@"<ul><li>{0}</li>
                                    <li>{1}</li>
                                    <li>{2}</li>
                                    <li>{3}</li>
                                    <li>{4}</li>
                                 </ul>", tableResult, treeResult, layoutResult, languageResult, accessResult);
                
            }
        }
        protected void skipLocation(object sender, EventArgs e)
        {
            // Skipping hides the location form and shows the completion panel without touching the
            // settings.
            ph.Visible = false;
            done.Visible = true;        
        }
        protected void addLocation(object sender, EventArgs e)
        {
            ph.Visible = false;

            try
            {
                // In the template, {0} is the domain used as both name and url, {1} is the current
                // user's id and {2} is the alias.
                string repoString = "<root><repository name='{0}' alias='{2}' type='CourierWebserviceRepositoryProvider' visible='true'>\r\n                                <url>{0}</url>\r\n                                <user>{1}</user>\r\n                                <!--\r\n                                Alternative, you can specify the specific  login / password / encryption values\r\n                                <login>admin</login>\r\n                                <password>1234</password>\r\n                                <passwordEncoding>Clean|Hashed</passwordEncoding>\r\n                                -->\r\n                            </repository></root>";

                var doc = Core.Context.Current.SettingsXml;
                // The first repositories element anywhere in the settings XML receives the new
                // entry. If there is none, repoNode is null, and the resulting exception is
                // reported through the catch below.
                var repoNode = doc.SelectSingleNode("//repositories");
                var user = umbraco.BusinessLogic.User.GetCurrent();
                var domain = tb_domain.Text.ToLower();
                if (!domain.StartsWith("http"))
                    domain = "http://" + domain;


                repoString = String.Format(repoString, domain, user.Id, tb_domain.Text.ToLower().Replace(" ", "").Replace(".","").Trim()); // Alias from the domain before the http:// prefix

                var repoDoc = new System.Xml.XmlDocument();
                repoDoc.LoadXml(repoString);

                var repo = repoDoc.SelectSingleNode(".//repository");
                // The repository element belongs to repoDoc, so it must be imported into the
                // settings document before it can be appended. A deep import brings its child
                // elements along.
                repoNode.AppendChild(doc.ImportNode(repo, true));

                // The file is saved first and then the settings are reloaded, so the in-memory
                // settings include the new repository.
                doc.Save(Core.Context.Current.SettingsFilePath);
                Core.Context.Current.Settings.Reload();
                done.Visible = true;
            }
            catch (Exception ex)
            {
                // On failure the exception text is shown in the feedback control and the
                // completion panel stays hidden, since the form was already hidden above.
                fb1.type = global::umbraco.uicontrols.Feedback.feedbacktype.error;
                fb1.Text = ex.ToString();
            }

        }
    }
}
