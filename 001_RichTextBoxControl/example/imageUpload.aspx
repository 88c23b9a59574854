<%@ Page Language="C#" %>
<html>
<head><title>Image upload</title></head>
<body style="margin: 0">
	<form id="UploadForm" runat="server" enctype="multipart/form-data">
		<rtb:ImageUpload ID="Upload1" runat="server" />
	</form>
</body>
</html>
