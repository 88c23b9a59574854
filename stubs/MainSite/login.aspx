<%--
  Stand-in for the core's sign-in page (FrontEndSecurity.LoginPageForType): signs in the user named
  by u without a password by setting the core's login cookie to that user's actor id, then goes to
  ReturnURL when given. An empty u signs out.
--%>
<%@ Page Language="C#" %>
<%@ Import Namespace="MelteTro.Core" %>
<script runat="server">
    protected string Message = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        string username = Request["u"];
        if (username == null)
        {
            return;
        }
        HttpCookie cookie = new HttpCookie(FrontEndSecurity.FEUserCookieName) { Path = "/" };
        System.Data.DataTable users = username == "" ? null : MelteTro.Core.Profile.UserDBSearch("", "", username, "", "", "");
        if (users != null && users.Rows.Count > 0)
        {
            cookie.Value = users.Rows[0]["FrontEndActorID"].ToString();
            cookie.Expires = DateTime.Now.AddMinutes(20);
            Message = "Signed in as " + username;
        }
        else
        {
            cookie.Expires = DateTime.Now.AddDays(-1);
            Message = username == "" ? "Signed out" : "Unknown user " + username;
        }
        Response.Cookies.Add(cookie);
        if (users != null && users.Rows.Count > 0 && !string.IsNullOrEmpty(Request["ReturnURL"]))
        {
            Response.Redirect(Request["ReturnURL"]);
        }
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Sign in</title></head>
<body>
<form method="get" action="/login.aspx">
  <input name="u" placeholder="username" />
  <input type="hidden" name="ReturnURL" value="<%= HttpUtility.HtmlAttributeEncode(Request["ReturnURL"] ?? "") %>" />
  <button type="submit">Sign in</button>
</form>
<p><%= HttpUtility.HtmlEncode(Message) %></p>
</body>
</html>
