<%@ Page Language="C#" Inherits="ExampleApp.UsersPage" %>
