<%@ Page Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Pages.FeedProxy" %>
