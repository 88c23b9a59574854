<%-- Stand-in for the main site's page that shows an API app page inside 002's Layout control. --%>
<%@ Page Language="C#" %>
<%@ Register TagPrefix="api" TagName="Layout" Src="~/admin/apps/API/Layout.ascx" %>
<!DOCTYPE html>
<html>
<head><title>Intranet</title></head>
<body>
<api:Layout runat="server" />
</body>
</html>
