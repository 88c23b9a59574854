<%-- Frames the app page that Layout found for the requested URL. --%>
<%@ Control Language="C#" Inherits="MelteTro.API.iDAPIInternal.Layout" %>
<iframe src="<%= HttpUtility.HtmlAttributeEncode(_RedirectionUrl) %>" style="width:100%;height:90vh;border:0"></iframe>
