<%@ Page Language="C#" Inherits="ExampleApp.NotePage" %>
<form runat="server">
<asp:PlaceHolder ID="DisplayMode" runat="server" Visible="false">
  <h3><asp:Literal ID="DisplayHeading" runat="server" /></h3>
  <p><asp:Literal ID="DisplayText" runat="server" /></p>
</asp:PlaceHolder>
<asp:PlaceHolder ID="EditMode" runat="server" Visible="false">
  <asp:TextBox ID="EditHeading" runat="server" />
  <asp:TextBox ID="EditText" runat="server" TextMode="MultiLine" />
</asp:PlaceHolder>
</form>
