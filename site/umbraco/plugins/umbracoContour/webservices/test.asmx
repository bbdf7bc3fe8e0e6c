<%@ WebService Language="C#" Class="Umbraco.Forms.UI.Webservices.test" %>
