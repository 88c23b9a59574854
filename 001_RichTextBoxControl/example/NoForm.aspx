<%@ Page Language="C#" %>
<html><body><rtb:RichTextBox ID="Editor1" runat="server" /></body></html>
