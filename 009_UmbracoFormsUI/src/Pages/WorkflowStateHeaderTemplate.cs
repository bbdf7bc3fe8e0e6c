/*
 * Writes a heading and opens a state container div for one workflow state section; the footer
 * template supplies the closing tag. Both literals get fixed text when instantiated, and on data
 * binding each appends the ID of its grandparent control as the state name. For example, a control
 * ID of Submitted yields a heading ending in Submitted and a div with id="Submitted".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Umbraco.Forms.UI.Pages
{
    public class WorkflowStateHeaderTemplate : ITemplate
    {
        public void InstantiateIn(Control container)
        {
            Literal litTitleStart = new Literal();
            litTitleStart.Text = "<h2 class=\"propertypaneTitel\">When the form has been ";
            litTitleStart.DataBinding += new EventHandler(this.litTitle_DataBinding);
            container.Controls.Add(litTitleStart);

            Literal litContainerStart = new Literal();
            litContainerStart.Text = "<div class=\"statecontainer\" id=\"";
            litContainerStart.DataBinding += new EventHandler(this.litContainer_DataBinding);
            container.Controls.Add(litContainerStart);
        }

        private void litTitle_DataBinding(object sender, EventArgs e)
        {
            string state = ((Literal)sender).Parent.Parent.ID;
            ((Literal)sender).Text += state;
            ((Literal)sender).Text += "</h2>";
        }

        private void litContainer_DataBinding(object sender, EventArgs e)
        {
            string state = ((Literal)sender).Parent.Parent.ID;
            ((Literal)sender).Text += state;
            ((Literal)sender).Text += "\">";
        }

    }
}
