/*
 * Brings the forms database schema and a Razor form macro up to date when the page loads. A probe
 * read of field conditions decides the schema step: if it throws, the upgrade script is run.
 * Whatever that outcome, the macro and its form picker parameter are then created if no macro with
 * its alias exists yet.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using umbraco.DataLayer;
using Umbraco.Forms.Data.Storage;
using umbraco.cms.businesslogic;
using umbraco.cms.businesslogic.datatype;
using umbraco.cms.businesslogic.macro;

using umbraco.BasePages;
using Umbraco.Forms.Data;
using umbraco.BusinessLogic;
using umbraco.BusinessLogic.Actions;
using System.Data.SqlClient;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.UI.Pages
{
    public partial class Upgrade : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Literal litStatus;

        protected void Page_Load(object sender, EventArgs e)
        {
            FieldConditionStorage storage = new FieldConditionStorage();
            try{
                storage.GetAllFieldConditions();
            }catch(Exception){
                // need to do a schema upgrade
                if (CompatibilityHelper.IsMySQL || umbraco.GlobalSettings.DbDSN.ToLower().Contains("SQLCE4Umbraco.SqlCEHelper,SQLCE4Umbraco".ToLower()))
                {
                    // For MySQL or an SQL CE connection the script is split on semicolons and each
                    // piece is executed on its own call.
                    string[] statements = Umbraco.Forms.Core.Installer.Resources.SqlUpgrade().Split(new char[] { ';' });
                    foreach (string statement in statements)
                    {
                        // Blank pieces are skipped, such as the text after the final semicolon.
                        if (statement.Trim().Length > 0)
                            umbraco.BusinessLogic.Application.SqlHelper.ExecuteNonQuery(statement, new IParameter[0]);
                    }
                }
                else {
                    
                    // Other databases receive the whole upgrade script in a single call.
                    umbraco.BusinessLogic.Application.SqlHelper.ExecuteNonQuery(Umbraco.Forms.Core.Installer.Resources.SqlUpgrade(), new IParameter[0]);
                    
                }
            }
            
            var m = umbraco.cms.businesslogic.macro.Macro.GetByAlias("umbracoContour.RazorRenderForm");
            if (m == null)
            {
                m = umbraco.cms.businesslogic.macro.Macro.MakeNew("Insert form from Umbraco Contour (Razor)");
                m.Alias="umbracoContour.RazorRenderForm";
                m.ScriptingFile = "MvcRenderContourForm.cshtml";
                m.UseInEditor = true;
                m.RenderContent = true;
                m.Save();
                
                // The macro is saved first, so the property can point at it through mp.Macro. Once
                // the macro exists, later loads find its alias and skip this block.
                MacroProperty mp = new umbraco.cms.businesslogic.macro.MacroProperty();
                mp.Name = "Choose a form";
                mp.Alias = "FormGuid";
                mp.Public = true;
                mp.Type = new MacroPropertyType("FormPicker");
                mp.Macro = m;
                mp.Save();
            }
        }
    }
}
