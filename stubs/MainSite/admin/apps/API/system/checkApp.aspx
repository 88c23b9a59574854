<%--
  Stand-in for the main site's API app check page, which IntranetModule calls with f=<folder> on
  an app's first request: loads the app and saves it in the database, registers its workflow
  actions and adds it to AppSystem.
--%>
<%@ Page Language="C#" %>
<%@ Import Namespace="MelteTro.API.iDAPIInternal" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        InternalApplication app = InternalApplication.Load(Request.QueryString["f"] ?? "", true);
        if (app == null)
        {
            Response.StatusCode = 404;
            Response.Write("No application in folder " + HttpUtility.HtmlEncode(Request.QueryString["f"]));
            return;
        }
        app.ManageWorkflowActions();
        AppSystem.Current.AddApplicationContext(app.FolderName);
        Response.Write("OK " + HttpUtility.HtmlEncode(app.FolderName));
    }
</script>
