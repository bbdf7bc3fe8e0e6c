<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.ViewRevision" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:UmbracoPanel ID="panel" runat="server" Text="Revision">
    <umb:Pane ID="ActionResultPane" runat="server" Visible="false">
      <p><asp:Literal ID="ActionResultMessage" runat="server" /></p>
    </umb:Pane>
    <umb:Pane ID="NamePanel" runat="server" Text="Revision">
      <h2><asp:Literal ID="lt_revisionName" runat="server" /></h2>
      <p>Items: <asp:Literal ID="RevisionCountValue" runat="server" />, resource files: <asp:Literal ID="ResourceCountValue" runat="server" /></p>
    </umb:Pane>
    <umb:Pane ID="p_name" runat="server" Text="Upload">
      <asp:Panel ID="UploadPanel" runat="server">
        <p>Upload a .zip of a revision as this revision (its current contents are replaced).</p>
        <asp:FileUpload ID="UploadPackageField" runat="server" />
        <asp:Button ID="UploadPackageButton" runat="server" Text="Upload" OnClick="UploadPackageButton_Click" />
        <asp:Button ID="UploadPackage" runat="server" Text="Upload" Visible="false" />
        <p><asp:Literal ID="UpDownErrorMessages" runat="server" /></p>
      </asp:Panel>
    </umb:Pane>
    <umb:Pane ID="DownloadsPane" runat="server" Text="Download">
      <umb:PropertyPanel ID="pp_download" runat="server" Text="Files">
        <ul>
          <li id="ArchiveDownloadListItem" runat="server"><asp:LinkButton ID="ArchiveDownload" runat="server" Text="The revision as a .zip" OnClick="ArchiveDownloadClick" /></li>
          <asp:PlaceHolder ID="DownloadGraphAndMindMap" runat="server">
            <li><asp:LinkButton ID="GraphDownload" runat="server" Text="Dependency graph (graph.xml)" OnClick="CreateGraphClick" /></li>
            <li><asp:LinkButton ID="MindmapDownload" runat="server" Text="Mind map (mindmap.bmd)" OnClick="CreateMindMapClick" /></li>
          </asp:PlaceHolder>
        </ul>
        <asp:Button ID="CreateGraphAndMindmap" runat="server" Text="Graph" Visible="false" />
        <asp:HiddenField ID="MindMapHiddenField" runat="server" />
        <asp:HiddenField ID="GraphHiddenField" runat="server" />
      </umb:PropertyPanel>
    </umb:Pane>
  </umb:UmbracoPanel>
</asp:Content>
