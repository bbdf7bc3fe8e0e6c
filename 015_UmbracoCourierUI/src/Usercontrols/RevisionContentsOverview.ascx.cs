/*
 * Lists the resources and revision items of the Revision the host assigns, on the first request
 * only. Each list gets a count caption and a bound grid, or a message when it is empty. Revision
 * is dereferenced in Page_Load, so it must be set before the control loads.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.UI.Usercontrols
{
    public class RevisionContentsOverview : UserControl
    {
        protected Literal litResourceInfo;
        protected GridView GridView1;
        protected Literal litRevisionInfo;
        protected GridView GridView2;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                var resources = Revision.GetAllResources();
                var revisionItems = Revision.GetAllRevisionItems();

                //databind resources
                if (resources.Count > 0)
                {
                    // With three resources the caption reads "(3 resources found)". When the list
                    // is empty the grid is left unbound.
                    this.litResourceInfo.Text = String.Format("({0} resources found)", resources.Count);
                    this.GridView1.DataSource = resources;
                    this.GridView1.DataBind();

                }
                else
                {
                    this.litResourceInfo.Text = "(This revision doesn't contain any resources)";
                }


                //databind revisionitems
                if (revisionItems.Count > 0)
                {
                    // Revision items follow the same pattern as resources, with their own caption
                    // and grid.
                    this.litRevisionInfo.Text = String.Format("({0} revision items found)", revisionItems.Count);
                    this.GridView2.DataSource = revisionItems;
                    this.GridView2.DataBind();
                }
                else
                {
                    this.litRevisionInfo.Text = "(This revision doesn't contain any revision items)";
                }

            }
        }


        public Revision Revision { get; set; }


    }
}
