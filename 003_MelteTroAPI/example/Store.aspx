<%@ Page Language="C#" Inherits="ExampleApp.StorePage" %>
