<%@ Control Language="C#" %>
<script runat="server">
	void Editor1_TextSave(object sender, EventArgs e) { Saved.Text = "Saved to content/edit1.aspx"; }
</script>
<rtb:RichTextBox ID="Editor1" runat="server" AspxFileName="~/content/edit1.aspx" OnTextSave="Editor1_TextSave" />
<p><asp:Label ID="Saved" runat="server" /> <a href="content/edit1.aspx">View the page</a></p>
