/*
 * Lists every configured repository location with its provider and settings. On first load the
 * aliases from RepositoryStorage are sorted alphabetically and bound to a repeater. For each data
 * row the handler loads the repository by alias and fills in its name, the provider name and
 * description, and a definition list of its non-empty settings. If loading throws for any reason,
 * the row keeps the alias as its name and shows a red warning whose wording depends on whether
 * licensing reports trial mode.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Storage;
using Umbraco.Courier.Core.Licensing;

namespace Umbraco.Courier.UI.Pages {
    public class SimpleLocations : CourierBasePage {
        protected umbraco.uicontrols.UmbracoPanel panel;
        protected umbraco.uicontrols.Pane p_deploy;
        protected Repeater rp_revisions;
        protected umbraco.uicontrols.Pane p_info;

        protected void Page_Load(object sender, EventArgs e) {
            if (!Page.IsPostBack) {
                using (ExecutionContext context = new ExecutionContext()) {
                    var repositoryStorage = new RepositoryStorage(context);
                    var repositories = repositoryStorage.GetAllAliases().OrderBy(f => f).ToList();


                    this.rp_revisions.DataSource = repositories;
                    // The handler is attached before DataBind because ItemDataBound fires during
                    // binding. It is attached only on first load, when binding takes place.
                    this.rp_revisions.ItemDataBound += new RepeaterItemEventHandler(rp_revisions_ItemDataBound);
                    this.rp_revisions.DataBind();
                }
            }
        }

        private void rp_revisions_ItemDataBound(object sender, RepeaterItemEventArgs e) {
            // Header, footer and separator rows are skipped; only item and alternating rows carry
            // an alias as DataItem.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem) {

                Literal lt_name = (Literal)e.Item.FindControl("lt_name");
                Literal lt_desc = (Literal)e.Item.FindControl("lt_desc");
                Literal lt_config = (Literal)e.Item.FindControl("lt_config");

                string itemAlias = (string)e.Item.DataItem;

                lt_name.Text = itemAlias; // The alias until the location loads

                try {

                    // Each row opens its own ExecutionContext, so one failing location does not
                    // affect the others.
                    using (ExecutionContext context = new ExecutionContext())
                    {
                        var repositoryStorage = new RepositoryStorage(context);
                        var repository = repositoryStorage.GetByAlias(itemAlias);

                        lt_name.Text = repository.Name;
                        lt_desc.Text = "<strong>" + repository.Provider.Name + ":</strong> <br/>" + repository.Provider.Description;
                        lt_config.Text = "<dl>";
                        // Only direct child elements of the settings XML are listed, and nodes
                        // with an empty value are left out of the definition list.
                        foreach (System.Xml.XmlNode node in repository.SettingsXml.SelectNodes("./*")) {
                            if (node != null && !string.IsNullOrEmpty(node.GetNodeValue())) {
                                lt_config.Text += "<dt>" + node.Name + "</dt><dd>" + node.GetNodeValue() + "</dd>";
                            }
                        }
                        lt_config.Text += "</dl>";
                    }
                } catch {
                    string warning = "Location could not be loaded, this is most likely due to a mistake in the configuration, check /config/courier.config";

                    if (InfralutionLicensing.IsTrial()) {
                        warning = "Location could not be loaded, this could be a configuration error, or because Courier is running in trial mode, and cannot not load locations not on the local machine";
                    }
                    lt_desc.Text = "<span style='color: red;'>" + warning + "</span>";
                }

            }
        }
    }
}
