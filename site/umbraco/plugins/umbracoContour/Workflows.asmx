<%@ WebService Language="C#" Class="UmbracoContour.Webservices.Workflows" %>
