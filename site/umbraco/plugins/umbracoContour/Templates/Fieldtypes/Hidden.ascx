<%@ Control Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Templates.Fieldtypes.Hidden" %>
