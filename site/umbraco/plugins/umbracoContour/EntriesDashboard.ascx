<%@ Control Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Dashboard.EntriesDashboard" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<umb:Pane ID="entries" runat="server" Text="Entries" />
