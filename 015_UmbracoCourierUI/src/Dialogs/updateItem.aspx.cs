using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.UI.Pages;

namespace Umbraco.Courier.UI.Dialogs
{
    /// <summary>
    /// Dialog that packages an item for a selected destination repository and extracts it step by step.
    /// </summary>
    public class UpdateItem : CourierBasePage
    {
        public Guid ProviderGuid;
        
        public SystemItem SystemItem;
        /// <summary>
        /// Created once per dialog and kept in view state. Packaging at step 3 and extraction at
        /// step 4 run on separate postbacks and must use the same directory. The "__" prefix plus a
        /// new GUID keeps each dialog's directory distinct.
        /// </summary>
        protected string SnapShotDirectory {
            get { 
                if(this.ViewState["SnapShotDirectory"] == null)
                    this.ViewState["SnapShotDirectory"] = "__" + Guid.NewGuid().ToString();

                return this.ViewState["SnapShotDirectory"].ToString();
            }
        }

        /// <summary>
        /// Wizard position kept in view state. A missing or unparsable value reads as 0.
        /// </summary>
        protected int Step
        {
            get
            {
                int _step = 0;
                
                if (this.ViewState["CurrentStep"] != null)
                    int.TryParse(this.ViewState["CurrentStep"].ToString(), out _step);

                return _step;
            }
            set { this.ViewState["CurrentStep"] = value; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // A fresh, non-postback request always restarts the wizard at step 0.
                Step = 0;
                renderSteps();
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (!string.IsNullOrEmpty(Request["providerguid"]) && !string.IsNullOrEmpty(Request["itemid"]))
            {
                // new Guid throws FormatException on a malformed providerguid. Without both
                // parameters, ProviderGuid stays empty and SystemItem stays null.
                ProviderGuid = new Guid(Request["providerguid"]);
                SystemItem = ItemProviderCollection.Instance.FindProviderSystemItem(ProviderGuid, Request["itemid"]);
                
                // The empty key is the placeholder. renderSteps copies only a non-empty selection
                // into selectedDestination.
                var destinations = new Dictionary<string, string>();
                destinations.Add("", "Select a destination");

                using (ExecutionContext ctx = new ExecutionContext())
                {
                    var repoStorage = new Core.Storage.RepositoryStorage(ctx);
                    foreach (var repo in repoStorage.GetAll())
                    {
                        using (repo)
                        {
                            // Repositories without a provider are left out. Add throws if two
                            // repositories share an alias.
                            if(repo.Provider != null)
                                destinations.Add(repo.Alias, repo.Name);
                        }
                    }

                }

                // Bound on every request during Init, before posted values are loaded, so the
                // user's selection is still applied on postback.
                ddDestination.DataSource = destinations;
                ddDestination.DataValueField = "Key";
                ddDestination.DataTextField = "Value";
                ddDestination.DataBind();
            }
        }

        /// <summary>
        /// Adds the ids of all descendants of id, depth first, recursing only into items flagged
        /// HasChildren.
        /// </summary>
        private void GetAllChildren(ItemIdentifier id, Core.Interfaces.IPackagingTarget source, ref ItemIdentifierCollection ids)
        {
            foreach (var item in source.GetChildren(id))
            {
                ids.Add(item.ItemId);
                if (item.HasChildren)
                    this.GetAllChildren(item.ItemId, source, ref ids);
            }
        }

        /// <summary>
        /// Packages into SnapShotDirectory using the repository chosen as destination and the
        /// default repository. The queue is cleared first so only this item, plus its children when
        /// the box is ticked, is queued.
        /// </summary>
        public bool PackageSelectedItems()
        {
            using (var context = new ExecutionContext())
            {
                Core.Storage.RepositoryStorage _repoStore = new Core.Storage.RepositoryStorage(context);
                using (var packager =
                    new Core.Packaging.RevisionPackaging(context, _repoStore.GetByAlias(selectedDestination.Value), new Core.Repository(RepositoryProviderCollection.Instance.GetDefault(context)), this.SnapShotDirectory))
                {
                    packager.ClearQueue();
                    
                    var ids = new ItemIdentifierCollection();
                    
                    ids.Add(this.SystemItem.ItemId);

                    packager.AddToQueue(this.SystemItem.ItemId, this.cbTransferAllChildren.Checked, int.MaxValue);

                    packager.Package();
                    return true;
                }
            }
        }

        /// <summary>
        /// Extracts the package that PackageSelectedItems wrote. It relies on the same
        /// SnapShotDirectory, so it must run on a later postback of the same dialog. Unticked
        /// overwrite boxes leave the extraction's own default modes.
        /// </summary>
        public void extractPackage()
        {
            using (var context = new ExecutionContext())
            {
                using (var e = new Core.Extraction.RevisionExtraction(context,
                                                               new Core.Repository(RepositoryProviderCollection.
                                                                                       Instance.GetDefault(context)),
                                                               new Core.Repository(RepositoryProviderCollection.
                                                                                       Instance.GetDefault(context)),
                                                               this.SnapShotDirectory))
                {
                    if (this.cbOverWriteDeps.Checked)
                        e.DependencyOverwritemode = OverwriteMode.Always;

                    if (this.cbOverWriteFiles.Checked)
                        e.ResourceOverwritemode = OverwriteMode.Always;

                    e.Extract();
                }
            }
        }

        /// <summary>
        /// Every button postback advances the wizard by exactly one call to renderSteps.
        /// </summary>
        protected void go(object sender, EventArgs e)
        {
            renderSteps();
        }

        /// <summary>
        /// Runs the current step, then advances Step: 0 destination, 1 children, 2 dependencies, 3
        /// package, 4 extract. After step 4, Step is 5 and further postbacks match no case.
        /// </summary>
        private void renderSteps()
        {
            // Keeps the last non-empty choice, so a postback with the placeholder selected does
            // not clear the destination.
            if (ddDestination.SelectedValue != "")
            {
                selectedDestination.Value = ddDestination.SelectedValue;
            }

            switch (this.Step)
            {
                case 0:
                    // Select Destination
                    this.paneSelectDestination.Visible = true;
                    Step++;

                    break;
                case 1:
                    // Select Item Children
                    var cItems = ItemProviderCollection.Instance.GetProviderAvailableSystems(ProviderGuid, SystemItem.ItemId);
                    // With no child systems the children pane is skipped. Step is incremented
                    // twice here (1 to 3), the dependencies pane is shown now, and the next
                    // postback packages.
                    if (cItems.Any())
                    {
                        this.paneSelectItems.Visible = true;
                        this.phChildSelection.Visible = true;
                    }
                    else
                    {
                        this.paneSelectItems.Visible = false;
                        this.paneSelectDependencies.Visible = true;
                        Step++;
                    }

                    Step++;

                    break;
                case 2:
                    // Select Item's dependences

                    this.paneSelectItems.Visible = false;
                    this.paneSelectDependencies.Visible = true;

                    Step++;
                    break;
                case 3:
                    // Selection overwrite options
                    this.paneSelectDependencies.Visible = false;
                    this.paneRunUpdate.Visible = true;

                    // Packaging runs while the overwrite options are shown. Those options are read
                    // only later, by extractPackage at step 4.
                    this.PackageSelectedItems();

                    Step++;

                    break;
                case 4:
                    // wrap up

                    this.paneSelectDestination.Visible = false;
                    this.phButtons.Visible = false;
                    this.paneRunUpdate.Visible = false;

                    // Needs the package written at step 3 into SnapShotDirectory.
                    this.extractPackage();
                    

                    this.paneDone.Visible = true;

                    Step++;

                    break;
            }
        }

        #region Designer Declarations
        /// <summary>
        /// paneNoRepositoriesAvailable control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::umbraco.uicontrols.Pane paneNoRepositoriesAvailable;

        /// <summary>
        /// paneNoUpdatesAvailable control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::umbraco.uicontrols.Pane paneNoUpdatesAvailable;

        /// <summary>
        /// selectedDestination control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.HiddenField selectedDestination;

        /// <summary>
        /// paneSelectDestination control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::umbraco.uicontrols.Pane paneSelectDestination;

        /// <summary>
        /// ddDestination control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.DropDownList ddDestination;

        /// <summary>
        /// paneSelectItems control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::umbraco.uicontrols.Pane paneSelectItems;

        /// <summary>
        /// phChildSelection control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.PlaceHolder phChildSelection;

        /// <summary>
        /// cbTransferAllChildren control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.CheckBox cbTransferAllChildren;

        /// <summary>
        /// paneSelectDependencies control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::umbraco.uicontrols.Pane paneSelectDependencies;

        /// <summary>
        /// cbOverWriteDeps control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.CheckBox cbOverWriteDeps;

        /// <summary>
        /// cbOverWriteFiles control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.CheckBox cbOverWriteFiles;

        /// <summary>
        /// paneRunUpdate control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::umbraco.uicontrols.Pane paneRunUpdate;

        /// <summary>
        /// paneDone control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::umbraco.uicontrols.Pane paneDone;

        /// <summary>
        /// phButtons control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.PlaceHolder phButtons;

        #endregion

    }
}
