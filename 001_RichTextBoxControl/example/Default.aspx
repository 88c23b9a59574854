<%@ Page Language="C#" ContentType="text/html; charset=utf-8" %>
<script runat="server">
	void Editor1_TextChange(object sender, EventArgs e) { Changed.Text = "TextChange raised"; }
	void Page_Load(object sender, EventArgs e) {
		if (IsPostBack) {
			Html.Text = Server.HtmlEncode(Editor1.Text);
			Plain.Text = Server.HtmlEncode(Editor1.TextPlain);
			Xhtml.Text = Server.HtmlEncode(Editor1.TextXhtml);
		}
	}
</script>
<html>
<head><title>RichTextBox example</title></head>
<body>
	<form id="Form1" runat="server">
		<rtb:RichTextBox ID="Editor1" runat="server" WordLimitIsEnabled="true" WordLimitCount="200" OnTextChange="Editor1_TextChange" />
		<asp:Button ID="Submit" runat="server" Text="Submit" />
		<p><asp:Label ID="Changed" runat="server" /></p>
		<h3>Text</h3><pre id="Text"><asp:Literal ID="Html" runat="server" /></pre>
		<h3>TextPlain</h3><pre id="TextPlain"><asp:Literal ID="Plain" runat="server" /></pre>
		<h3>TextXhtml</h3><pre id="TextXhtml"><asp:Literal ID="Xhtml" runat="server" /></pre>
		<p><a href="FileEdit.aspx">Edit a file</a></p>
	</form>
</body>
</html>
