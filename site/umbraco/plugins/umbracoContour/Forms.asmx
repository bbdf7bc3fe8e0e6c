<%@ WebService Language="C#" Class="UmbracoContour.Webservices.Forms" %>
