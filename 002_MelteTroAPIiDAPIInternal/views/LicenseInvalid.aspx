<%-- Tells that an API app's licence is not valid, with the explanation given as e. --%>
<%@ Page Language="C#" Inherits="MelteTro.API.iDAPIInternal.LicenseInvalidPage" %>
<!DOCTYPE html>
<html>
<head><title>Licence not valid</title></head>
<body>
<h1>This application's licence is not valid</h1>
<p><%= HttpUtility.HtmlEncode(_Explanation) %></p>
</body>
</html>
