<%@ Page Language="C#" %>
<html><body><form runat="server"><rtb:RichTextBox runat="server" /></form></body></html>
