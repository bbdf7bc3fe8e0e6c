/*
 * Shows a list of Dependency objects in a repeater. The host sets Dependencies before the control
 * loads, and on the first request BindItems either binds them or hides the repeater when the list
 * is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using umbraco;
using umbraco.BusinessLogic;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.UI.Usercontrols
{
    public class DependencySelector : UserControl
    {
        protected Repeater rpDependencies;

        protected void Page_Load(object sender, EventArgs e)
        {
            // On postback nothing is rebound, so the repeater shows only what ASP.NET restores for
            // it.
            if (!Page.IsPostBack)
            {
                this.BindItems();
            }
        }

        #region Properties

        public List<Dependency> Dependencies { get; set; }

        #endregion

        public void BindItems()
        {
            
            // BindItems is public, so a host can call it again after changing Dependencies.
            if (Dependencies != null && Dependencies.Count > 0)
            {
                this.rpDependencies.Visible = true;
                this.rpDependencies.DataSource = this.Dependencies;
                this.rpDependencies.DataBind();   
            }
            else
            {
                this.rpDependencies.Visible = false;
            }

        }

        protected void RenderItemChildren(object sender, RepeaterItemEventArgs e)
        {

        }
    }
}
