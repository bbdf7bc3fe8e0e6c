/*
 * Emits, for each data-bound container, the closing tag of the state container opened by the
 * header template, followed by an Add Workflow button. The state name is the ID of the literal's
 * grandparent control. The icon markup depends on whether the platform is version 7 or newer.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.UI.Pages
{
    public class WorkflowStateFooterTemplate : ITemplate
    {
        public void InstantiateIn(Control container)
        {
            Literal litTitle = new Literal();
            litTitle.DataBinding += new EventHandler(this.litTitle_DataBinding);
            container.Controls.Add(litTitle);
        }

        private void litTitle_DataBinding(object sender, EventArgs e)
        {
            string state = ((Literal)sender).Parent.Parent.ID;
            string icon = "<i title='Add Workflow' class='icon icon-add'></i>";
            if (!CompatibilityHelper.IsVersion7OrNewer)
                icon = "<img style='vertical-align: middle'src = 'css/img/add_small.png'/ >";
            ((Literal)sender).Text = "</div><button class=\"btn\" onclick=\"javascript:ShowUpdateWorkFlowDialog('', '" + state + "'); return false;\">" + icon + " <span>Add Workflow</span></button>";
        }

    }
}
