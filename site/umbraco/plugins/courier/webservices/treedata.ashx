<%@ WebHandler Language="C#" Class="Umbraco.Courier.UI.Webservices.TreeData, Umbraco.Courier.UI" %>
