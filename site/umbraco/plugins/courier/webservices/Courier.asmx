<%@ WebService Language="C#" Class="Umbraco.Courier.UI.Webservices.Courier, Umbraco.Courier.UI" %>
