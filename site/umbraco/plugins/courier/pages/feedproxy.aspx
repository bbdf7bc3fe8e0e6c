<%@ Page Language="C#" AutoEventWireup="true" Inherits="Umbraco.Courier.UI.Pages.feedproxy" %>
