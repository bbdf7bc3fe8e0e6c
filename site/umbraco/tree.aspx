<%@ Page Language="C#" Inherits="Umbraco.Web.BackOffice.TreePage" %>
