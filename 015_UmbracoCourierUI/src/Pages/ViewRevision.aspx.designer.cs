namespace Umbraco.Courier.UI.Pages
{
    public partial class ViewRevision
    {
        protected global::System.Web.UI.WebControls.Literal lt_revisionName;
        protected global::umbraco.uicontrols.UmbracoPanel panel;
        protected global::umbraco.uicontrols.Pane NamePanel;
        protected global::System.Web.UI.WebControls.Literal RevisionCountValue;
        protected global::System.Web.UI.WebControls.Literal ResourceCountValue;
        protected global::umbraco.uicontrols.PropertyPanel pp_download;
        protected global::umbraco.uicontrols.Pane ActionResultPane;
        protected global::System.Web.UI.WebControls.Literal ActionResultMessage;
        protected global::umbraco.uicontrols.Pane p_name;
        protected global::umbraco.uicontrols.Pane DownloadsPane;
        protected global::System.Web.UI.WebControls.Literal UpDownErrorMessages;
        protected global::System.Web.UI.WebControls.Panel UploadPanel;
        protected global::System.Web.UI.WebControls.FileUpload UploadPackageField;
        protected global::System.Web.UI.WebControls.Button UploadPackageButton;
        protected global::System.Web.UI.WebControls.Button UploadPackage;
        protected global::System.Web.UI.WebControls.Button CreateGraphAndMindmap;
        protected global::System.Web.UI.WebControls.HiddenField MindMapHiddenField;
        protected global::System.Web.UI.WebControls.HiddenField GraphHiddenField;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ArchiveDownloadListItem;
        protected global::System.Web.UI.WebControls.LinkButton ArchiveDownload;
        protected global::System.Web.UI.WebControls.PlaceHolder DownloadGraphAndMindMap;
        protected global::System.Web.UI.WebControls.LinkButton MindmapDownload;
        protected global::System.Web.UI.WebControls.LinkButton GraphDownload;
    }
}
