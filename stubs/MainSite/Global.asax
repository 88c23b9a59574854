<%--
  Stand-in for the main intranet site's application class: starts the API services and does the
  part of the core's URL rewriting that app pages need.
--%>
<%@ Application Language="C#" %>
<%@ Import Namespace="MelteTro.API.iDAPIInternal" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        APIStart.Start();
    }

    /// An app page asked for under /api/<folder>/ is shown in the layout, with its URL less the
    /// /api part in Items["VirtualUrl"]; the layout's frame URL /apps/API/<folder>/... goes on to
    /// the app at /apps/api/<folder>/..., the folder spelt as installed.
    void Application_BeginRequest(object sender, EventArgs e)
    {
        string path = Request.Path;
        if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
        {
            Context.Items["VirtualUrl"] = path.Substring(4) + Request.Url.Query;
            Context.RewritePath("/cfr/api/layout.aspx");
        }
        else if (path.StartsWith("/apps/API/"))
        {
            string[] parts = path.Substring(10).Split(new[] { '/' }, 2);
            MelteTro.API.iDAPIInternal.AppContext app;
            if (AppSystem.Current.Applications.TryGetValue(parts[0], out app))
            {
                parts[0] = app.AppFolderName;
            }
            Response.Redirect("/apps/api/" + string.Join("/", parts) + Request.Url.Query);
        }
    }
</script>
