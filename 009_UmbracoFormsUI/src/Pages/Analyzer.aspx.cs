/*
 * Shows in the grid the column list that MsSqlAnalyzer reports for the umbracoLog table, read
 * through a fixed local SQL Express connection string.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Umbraco.Forms.Core.Datasources.Schema.Analyzers;
using System.Data.Odbc;

using System.Data.SqlClient;


namespace Umbraco.Forms.UI.Pages
{
    public partial class Analyzer : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string connectionString = "Provider=SQLNCLI;Server=.\\SQLEXPRESS;Database=test;Uid=web;password=<password>;";
            
            
            
            
            MsSqlAnalyzer analyzer = new MsSqlAnalyzer(connectionString);

            // Binding runs on every load, postbacks included, so the grid is read from the
            // database again each time.
            grid.DataSource = analyzer.GetOleDbColumns("umbracoLog");
            grid.DataBind();

        }
    }
}
