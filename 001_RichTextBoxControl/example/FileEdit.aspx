<%@ Page Language="C#" ContentType="text/html; charset=utf-8" %>
<%@ Register TagPrefix="ex" TagName="FileEditor" Src="FileEditor.ascx" %>
<html>
<head><title>Edit a file</title></head>
<body>
	<form id="Form1" runat="server">
		<ex:FileEditor ID="Wrap1" runat="server" />
	</form>
</body>
</html>
