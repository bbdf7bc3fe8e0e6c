/*
 * Renders one workflow entry inside a Repeater as a sortable pane showing the workflow name with
 * Update and Delete links. InstantiateIn creates the controls with their static markup, and
 * DataBinding handlers complete them. Each handler reads the Workflow from the RepeaterItem naming
 * container, so the template works only for items bound to Workflow objects.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.UI.Pages
{
    public class WorkflowStateTemplate : ITemplate
    {
        int itemcount = 0;

        public void InstantiateIn(Control container)
        {

            Literal lcstart = new Literal();
            // The tag is left open here; lcstart_DataBinding appends the id and rel attributes,
            // closes the tag and opens an inner div.
            lcstart.Text = "<div style=\"margin-left:10px;margin-right:10px\" class=\"propertypane sortablepropertypane\" ";
            lcstart.DataBinding += new EventHandler(this.lcstart_DataBinding);

            Label lblName = new Label();
            lblName.CssClass = "workflowname";
            lblName.DataBinding += new EventHandler(this.lblName_DataBinding);

            HyperLink lnkUpdate = new HyperLink();
            lnkUpdate.CssClass = "iconButton update";
            lnkUpdate.Text = "Update";
            lnkUpdate.DataBinding += new EventHandler(this.lnkUpdate_DataBinding);

            HyperLink lnkDelete = new HyperLink();
            lnkDelete.CssClass = "iconButton delete";
            lnkDelete.Text = "Delete";
            lnkDelete.ForeColor = System.Drawing.Color.Red;
            lnkDelete.DataBinding += new EventHandler(this.lnkDelete_DataBinding);

            Literal lctop = new Literal();
            // Closes the inner div and then the outer pane div, both of which lcstart opens once
            // bound.
            lctop.Text = "<br style='clear:both;' /></div></div>";

            container.Controls.Add(lcstart);
            container.Controls.Add(lblName);
            container.Controls.Add(new LiteralControl(" "));
            container.Controls.Add(lnkUpdate);
            container.Controls.Add(new LiteralControl(" "));
            container.Controls.Add(lnkDelete);
            container.Controls.Add(lctop);

            this.itemcount++;
        }

        private void lcstart_DataBinding(object sender, EventArgs e)
        {
            Literal target = (Literal)sender;
            RepeaterItem container = (RepeaterItem)target.NamingContainer;

            // Text is appended to the markup set in InstantiateIn, so binding the same item twice
            // would append the attributes again.
            target.Text += string.Format("id=\"{0}\" rel=\"{1}\" ", ((Workflow)container.DataItem).Id, ((Workflow)container.DataItem).Id);
            target.Text += "><div>";
        }

        private void lnkDelete_DataBinding(object sender, EventArgs e)
        {
            HyperLink target = (HyperLink)sender;
            RepeaterItem container = (RepeaterItem)target.NamingContainer;

            target.NavigateUrl = string.Format("javascript:DeleteWorkFlow('{0}');", ((Workflow)container.DataItem).Id);
        }

        private void lnkUpdate_DataBinding(object sender, EventArgs e)
        {
            HyperLink target = (HyperLink)sender;
            RepeaterItem container = (RepeaterItem)target.NamingContainer;

            // The state comes from the grandparent control's ID, the same source the header and
            // footer templates use, so Update opens the dialog for this workflow within its state.
            string state = target.Parent.Parent.ID;

            target.NavigateUrl = string.Format("javascript:ShowUpdateWorkFlowDialog('{0}', '{1}' );", ((Workflow)container.DataItem).Id, state);
        }

        private void lblName_DataBinding(object sender, EventArgs e)
        {
            Label target = (Label)sender;
            RepeaterItem container = (RepeaterItem)target.NamingContainer;

            target.Text += ((Workflow)container.DataItem).Name;
            // Inactive workflows get an extra CSS class and a visible suffix, e.g. a workflow
            // named Mail shows as Mail (not active).
            if (!((Workflow)container.DataItem).Active)
            {
                target.CssClass += " notactive";
                target.Text += " (not active)";
            }
        }

    }
}
