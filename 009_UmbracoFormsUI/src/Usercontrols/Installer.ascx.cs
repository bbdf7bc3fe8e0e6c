/*
 * Runs the installation once when the control loads, as a fixed series of steps. The steps run the
 * database script, add the form picker datatype before version 7, add a dashboard section and
 * create-UI nodes, grant the application to the current user, add a macro property, patch
 * web.config before version 7, and add English language keys. Each step except the application
 * grant sits in its own try/catch. It records a success text or a red error holding the exception
 * text, and a failure sets hasErrors without stopping later steps. The statuses are shown as a
 * list under a header chosen by hasErrors, followed by a button that opens the application.
 */
using Umbraco.Forms.Core.Installer;
using Umbraco.Forms.Data;
using umbraco.BasePages;
using umbraco.BusinessLogic;
using umbraco.cms.businesslogic.datatype;
using umbraco.cms.businesslogic.datatype.controls;
using umbraco.cms.businesslogic.macro;
using umbraco.DataLayer;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Umbraco.Forms.UI.Usercontrols
{
	public partial class Installer : UserControl
	{

		protected void Page_Load(object sender, EventArgs e)
		{
			bool hasErrors = false;

			/* Install sql - also used for update*/
			string dbStatus = "Installed the database";
			try
			{
                // The whole creation script is logged before any of it runs.
                LogHelper.Debug(Umbraco.Forms.Core.Installer.Resources.SqlCreate());

                // the MySql.Data.MySqlClient.MySqlHelper.ExecuteNonQuery is not able to do multiple queries in one go, so we need to do this a little smarter
                if (Umbraco.Forms.Core.CompatibilityHelper.IsMySQL || (umbraco.GlobalSettings.DbDSN.ToLower().Contains("SQLCE4Umbraco.SqlCEHelper,SQLCE4Umbraco".ToLower())))
                {
                    // The form picker insert runs only before version 7, in both database
                    // branches.
                    if (!Umbraco.Forms.Core.CompatibilityHelper.IsVersion7OrNewer)
                        umbraco.BusinessLogic.Application.SqlHelper.ExecuteNonQuery(Umbraco.Forms.Core.Installer.Resources.SqlInsertFormPicker());

                    // Splitting on ';' and skipping blank pieces runs "A;B;" as two statements, A
                    // and B.
                    var queries = Umbraco.Forms.Core.Installer.Resources.SqlCreate().Split(';');
                    foreach (var query in queries)
                    {
                        if (query.Trim().Length > 0)
                        {
                            umbraco.BusinessLogic.Application.SqlHelper.ExecuteNonQuery(query);
                        }
                    }
                }
                else
                {
                    if (!Umbraco.Forms.Core.CompatibilityHelper.IsVersion7OrNewer)
                        umbraco.BusinessLogic.Application.SqlHelper.ExecuteNonQuery(Umbraco.Forms.Core.Installer.Resources.SqlInsertFormPicker());

                    // Other databases receive the whole script in one call.
                    umbraco.BusinessLogic.Application.SqlHelper.ExecuteNonQuery(Umbraco.Forms.Core.Installer.Resources.SqlCreate());
                }

			}
			catch (Exception ex)
			{
				hasErrors = true;
				// The exception text is embedded in the status HTML, and the remaining steps still
				// run.
				dbStatus = "<span style='color: red;'>Database could not be installed</span> + <br/><small>" + ex.ToString() + "</small>";
			}
			
			/* FormPicker datatype   */
			string dtStatus = "Added the forms datatype";
			try
			{
				// On version 7 or newer nothing is done, and dtStatus keeps its success text.
				if (!Umbraco.Forms.Core.CompatibilityHelper.IsVersion7OrNewer)
				{
                    //Doesn't already exist, so add it

                    Guid formPickerDataTypeId = new Guid("60A73E32-C48D-11DE-B452-FC9F55D89593");
                    const string dtName = "Form picker";

                    bool missing = true;
                    // The datatype is created only when no existing definition uses the form
                    // picker id, so a rerun adds no second one.
                    foreach (DataTypeDefinition dtDef in DataTypeDefinition.GetAll())
                    {
                        if (dtDef.DataType.Id == formPickerDataTypeId)
                        {
                            missing = false;
                            break;
                        }
                    }
                    if (missing)
                    {
                        // The definition is created under the user with id 0 and then bound to the
                        // form picker data type by id.
                        DataTypeDefinition dt = DataTypeDefinition.MakeNew(new User(0), dtName);
                        Factory dataTypeFactory = new Factory();
                        dt.DataType = dataTypeFactory.DataType(formPickerDataTypeId);
                        dt.Save();
                    }
					
				}
			}
			catch (Exception ex)
			{
				hasErrors = true;
				dtStatus = "<span style='color: red;'>Datatype could not be installed</span> + <br/><small>" + ex.ToString() + "</small>";
			}

		

			/* Add Contour dashboard */
			string dashboardStatus = "Added dashboard to Contour application";
			try
			{
				//Add umbraco dashboard config for Contour dashboard
				var dashboardFile = umbraco.xmlHelper.OpenAsXmlDocument("/config/dashboard.config");
				// The section is appended only when none with id "contour" exists, so a rerun
				// leaves the file unchanged.
				if (dashboardFile.SelectSingleNode("//section [@id = 'contour']") == null)
				{
					var contourSection = dashboardFile.ImportNode(Umbraco.Forms.Core.Installer.Resources.Dashboard(), true);

					dashboardFile.DocumentElement.AppendChild(contourSection);

					dashboardFile.Save(System.Web.HttpContext.Current.Server.MapPath("/config/dashboard.config"));
				}
			}
			catch (Exception ex)
			{
				hasErrors = true;
				dashboardStatus = "<span style='color: red;'>Dashboard could not be installed</span> + <br/><small>" + ex.ToString() + "</small>";
			}

			/* Add contour create nodes and application */
            string createUINodeFile = umbraco.GlobalSettings.Path + "/config/create/ui.xml";

			string createNodesStatus = "Updated " + createUINodeFile;
			try
			{
                var createNodesFile = umbraco.xmlHelper.OpenAsXmlDocument(createUINodeFile);
				// If the file has no createUI element, AppendChild throws and the catch records
				// the failure.
				var allowedRoot = createNodesFile.SelectSingleNode("//createUI");

				// Every resource node is appended on each run; this step does not check for
				// existing nodes.
				foreach (var item  in Umbraco.Forms.Core.Installer.Resources.CreateNodes()) {
					var node = (System.Xml.XmlNode)item;
					var allowedType = createNodesFile.ImportNode(node, true);

					allowedRoot.AppendChild(allowedType);
				}
				createNodesFile.Save(System.Web.HttpContext.Current.Server.MapPath(createUINodeFile));
			}
			catch (Exception ex)
			{
				hasErrors = true;
                createNodesStatus = "<span style='color: red;'>" + createUINodeFile + " could not be updated</span> + <br/><small>" + ex.ToString() + "</small>";
			}

			//Add Contour application
			User currentUser = UmbracoEnsuredPage.CurrentUser;
			// The application grant has no status entry and no try/catch. It is added only when
			// the current user has no application with alias "contour".
			bool hasContourApp = false;
			foreach (umbraco.BusinessLogic.Application app in currentUser.Applications)
			{
				if (app.alias == "contour")
				{
					hasContourApp = true;
					break;
				}
			}
			
			
			if (!hasContourApp)
				currentUser.addApplication("contour");
			
			/* Add Render Form macro control */
			string macroStatus = "Addded Formpicker macro control";
			try
			{
				// The property is added only when the macro exists and has no properties yet. A
				// missing macro leaves the success text in place.
				Macro frmMacro = Macro.GetByAlias("umbracoContour.RazorRenderForm");
				if (frmMacro != null)
				{
					if (frmMacro.Properties.Length == 0)
					{
						MacroProperty prop = new MacroProperty();
						prop.Name = "Choose a form";
						prop.Alias = "FormGuid";
						prop.Public = true;
						prop.Type = new MacroPropertyType("FormPicker");
						prop.Macro = frmMacro;
						prop.Save();
					}
				}
			}
			catch (Exception ex)
			{
				hasErrors = true;
				macroStatus = "<span style='color: red;'>Formpicker could not be added</span> + <br/><small>" + ex.ToString() + "</small>";
			}

			/* Update web.config to use correct Ajax assemblies  */
			string webstatus = "Updated web.config to use correct asp.net ajax assemblies";
			try
			{
			    //doesn't apply to v7 
                if (!Umbraco.Forms.Core.CompatibilityHelper.IsVersion7OrNewer) 
                {
                    var webconfig = new System.Xml.XmlDocument();
                    webconfig.Load(Server.MapPath("/web.config"));


                    // check for the "runtime" node
                    var rt = webconfig.SelectSingleNode("//runtime");
                    // A missing runtime element is created under the configuration element before
                    // bindings are added.
                    if (rt == null)
                    {
                        rt = umbraco.xmlHelper.addTextNode(webconfig, "runtime", "");
                        webconfig.SelectSingleNode("//configuration").AppendChild(rt);
                    }


                    var abn = rt.SelectSingleNode("/assemblyBinding");
                    // A new assemblyBinding element gets the assembly-binding namespace attribute
                    // before it is attached.
                    if (abn == null)
                    {
                        abn = umbraco.xmlHelper.addTextNode(webconfig, "assemblyBinding", "");
                        abn.Attributes.Append(umbraco.xmlHelper.addAttribute(webconfig, "xmlns", "urn:schemas-microsoft-com:asm.v1"));
                        rt.AppendChild(abn);
                    }

                    foreach (System.Xml.XmlNode node in Umbraco.Forms.Core.Installer.Resources.Runtime())
                    {
                        var importedNode = webconfig.ImportNode(node, true);

                        // Each binding is appended only when no assemblyIdentity with the same
                        // name attribute is found.
                        var newAssemblyIdentityName = importedNode.SelectSingleNode("//assemblyIdentity").Attributes.GetNamedItem("name").Value;
                        if (abn.SelectNodes("//assemblyIdentity [@name = '" + newAssemblyIdentityName + "']").Count == 0) //check to see the strong name doesn't already exist
                            abn.AppendChild(importedNode);
                    }

                    var ssw = webconfig.SelectSingleNode("//system.web.extensions/scripting/webServices");
                    // A missing webServices element is created under scripting. If scripting is
                    // absent, the append throws and the step fails.
                    if (ssw == null)
                    {
                        ssw = umbraco.xmlHelper.addTextNode(webconfig, "webServices", "");
                        webconfig.SelectSingleNode("//system.web.extensions/scripting").AppendChild(ssw);
                    }

                    var jsonSerialization = ssw.SelectSingleNode("//jsonSerialization");
                    // A missing jsonSerialization element is imported from the resource; an
                    // existing one has maxJsonLength set to 500000, whether or not the attribute
                    // was present.
                    if (jsonSerialization == null)
                    {
                        jsonSerialization = webconfig.ImportNode(Umbraco.Forms.Core.Installer.Resources.JsonSerialization(), true);
                        ssw.AppendChild(jsonSerialization);
                    }
                    else
                    {
                        if (jsonSerialization.Attributes["maxJsonLength"] != null)
                            jsonSerialization.Attributes["maxJsonLength"].Value = "500000";
                        else
                            jsonSerialization.Attributes.Append(umbraco.xmlHelper.addAttribute(webconfig, "maxJsonLength", "500000"));
                    }

                    webconfig.Save(Server.MapPath("/web.config"));

                } 

            }
			catch (Exception ex)
			{
				hasErrors = true;
				webstatus = "<span style='color: red;'>web.config could not be updated</span> + <br/><small>" + ex.ToString() + "</small>";
			}


			/*  Update lang file with Contour keys */
			string langstatus = "Updated english language file with Contour keys";
			try
			{
				var langen = umbraco.xmlHelper.OpenAsXmlDocument(umbraco.GlobalSettings.Path + "/config/lang/en.xml");
				var actionsRoot = langen.DocumentElement.SelectSingleNode("//area [@alias = 'actions']");
				// Without an "actions" area the keys are not added and the file is not saved, but
				// langstatus still reports success.
				if (actionsRoot != null)
				{
					foreach (var item in Umbraco.Forms.Core.Installer.Resources.LanguageFileActionKeys())
					{
						var xn = (System.Xml.XmlNode)item;
						var importedNode = langen.ImportNode(xn, true);
						actionsRoot.AppendChild(importedNode);
					}
					langen.Save(System.Web.HttpContext.Current.Server.MapPath(umbraco.GlobalSettings.Path + "/config/lang/en.xml"));
				}
			}
			catch (Exception ex)
			{
				hasErrors = true;
				langstatus = "<span style='color: red;'>English language file could not be updated</span> + <br/><small>" + ex.ToString() + "</small>";
			}

			header.Text = "Umbraco Contour has been installed";
			// Any single failed step switches the header to the error wording.
			if (hasErrors)
				header.Text = "Umbraco Contour Installer encountered some errors";

			// The list order differs from the run order: create-nodes is listed before the
			// dashboard step, which ran first.
			status.Text = string.Format(@"<ul><li>{0}</li>
                                    <li>{1}</li>
                                    <li>{2}</li>
                                    <li>{3}</li>
                                    <li>{4}</li>
                                    <li>{5}</li>
                                    <li>{6}</li>
                                 </ul>",  dbStatus, dtStatus, createNodesStatus, dashboardStatus, webstatus, macroStatus, langstatus);

			// opening the app.
			var umbracoPath = "/umbraco/#/contour";
			// Version 7 and newer open the application through a hash route, and older versions
			// through the legacy aspx page.
			if (Umbraco.Forms.Core.CompatibilityHelper.IsVersion7OrNewer==false) {
				umbracoPath = "/umbraco/umbraco.aspx?app=contour";
			}

			// The button navigates the parent window, so the link works when this control is shown
			// inside a frame.
			status.Text += "<p><button onclick=\"window.parent.location.href = '" + umbracoPath + "'; return false;\" class='btn btn-primary'>Open Umbraco Contour</button></p>";

			// The help paragraph is added only when a step failed.
			if (hasErrors)
				status.Text += "<p>The above errors can be resolved by consulting the install documents available on <a target='_blank' href='http://docs.example/redir/contourhelp'>docs.example</a></p>";

		}
	}
}
