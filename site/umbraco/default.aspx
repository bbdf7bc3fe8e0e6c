<%@ Page Language="C#" Inherits="Umbraco.Web.BackOffice.ShellPage" %>
