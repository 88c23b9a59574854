<%@ Page Language="C#" Inherits="ExampleApp.SitesPage" %>
