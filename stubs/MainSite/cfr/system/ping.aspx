<%-- Stand-in for the main site's ping page: answering it means the site, and so the API services, have started. --%>
<%@ Page Language="C#" %>OK
