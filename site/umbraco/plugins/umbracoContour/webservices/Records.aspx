<%@ Page Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Webservices.Records" %>
