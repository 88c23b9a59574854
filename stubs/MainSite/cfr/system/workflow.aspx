<%--
  Stand-in for the core's workflow engine: fires the workflow action named action of the app in
  folder f through the callback the app connected to AppSystem, with the state values given as
  entity, state, actor, workflow, stateName and event.
--%>
<%@ Page Language="C#" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="MelteTro.API.iDAPIInternal" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        string folder = Request.QueryString["f"] ?? "";
        InternalApplication app = InternalApplication.Load(folder, false);
        WorkFlowAction action = app == null ? null : app.WorkFlowActions.FirstOrDefault(a => a.Name == Request.QueryString["action"]);
        MelteTro.API.iDAPIInternal.AppContext context;
        if (action == null || !AppSystem.Current.Applications.TryGetValue(folder, out context))
        {
            Response.StatusCode = 404;
            Response.Write("No such workflow action");
            return;
        }
        // Reading CallbackContext wakes the app through its Ping.aspx when no live callback is kept.
        MelteTro.API.IApiCallbackContract callback = context.CallbackContext;
        if (callback == null)
        {
            Response.StatusCode = 503;
            Response.Write("The application has not connected");
            return;
        }
        callback.FireWorkFlowAction(action.ClassName, action.AssemblyName, int.Parse(Request.QueryString["entity"] ?? "0"),
            int.Parse(Request.QueryString["state"] ?? "0"), int.Parse(Request.QueryString["actor"] ?? "0"),
            Request.QueryString["workflow"] ?? "", Request.QueryString["stateName"] ?? "", int.Parse(Request.QueryString["event"] ?? "0"));
        Response.Write("Fired " + HttpUtility.HtmlEncode(action.ClassName));
    }
</script>
