<%@ Page Language="C#" Inherits="ExampleApp.InfoPage" %>
