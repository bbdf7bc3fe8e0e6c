<%@ WebService Language="C#" Class="UmbracoContour.Webservices.Designer" %>
