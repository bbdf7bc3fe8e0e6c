<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierDialog.master" Inherits="Umbraco.Courier.UI.Dialogs.UpdateItem" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <asp:HiddenField ID="selectedDestination" runat="server" />
  <umb:Pane ID="paneNoRepositoriesAvailable" runat="server" Visible="false"><p>There are no locations to update from.</p></umb:Pane>
  <umb:Pane ID="paneNoUpdatesAvailable" runat="server" Visible="false"><p>There are no updates for this item.</p></umb:Pane>
  <umb:Pane ID="paneSelectDestination" runat="server" Text="Update from" Visible="false">
    <asp:DropDownList ID="ddDestination" runat="server" />
  </umb:Pane>
  <umb:Pane ID="paneSelectItems" runat="server" Text="Children" Visible="false">
    <asp:PlaceHolder ID="phChildSelection" runat="server" Visible="false">
      <asp:CheckBox ID="cbTransferAllChildren" runat="server" Text="Include all children" />
    </asp:PlaceHolder>
  </umb:Pane>
  <umb:Pane ID="paneSelectDependencies" runat="server" Text="Dependencies" Visible="false">
    <p>The item's dependencies are fetched with it.</p>
  </umb:Pane>
  <umb:Pane ID="paneRunUpdate" runat="server" Text="Overwrite" Visible="false">
    <asp:CheckBox ID="cbOverWriteDeps" runat="server" Text="Overwrite existing dependencies" /><br />
    <asp:CheckBox ID="cbOverWriteFiles" runat="server" Text="Overwrite existing files" />
  </umb:Pane>
  <umb:Pane ID="paneDone" runat="server" Text="Done" Visible="false"><p>The item has been updated.</p></umb:Pane>
  <asp:PlaceHolder ID="phButtons" runat="server">
    <asp:Button runat="server" Text="Next" OnClick="go" />
  </asp:PlaceHolder>
</asp:Content>
