<%@ WebService Language="C#" Class="Umbraco.Courier.RepositoryProviders.Webservices.Repository, Umbraco.Courier.RepositoryProviders" %>
