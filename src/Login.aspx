<%@ Page Language="C#" %>
<%-- Stand-in for the admin site's sign-in: it checks the credentials in Web.config. --%>
<script runat="server">
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        if (FormsAuthentication.Authenticate(txtName.Text, txtPassword.Text))
        {
            FormsAuthentication.RedirectFromLoginPage(txtName.Text, false);
        }
        else
        {
            lblError.Text = "用户名或密码错误";
        }
    }
</script>
<html>
<body>
    <form runat="server">
        用户名：<asp:TextBox ID="txtName" runat="server" />
        密码：<asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
        <asp:Button ID="btnLogin" runat="server" Text="登录" OnClick="btnLogin_Click" />
        <asp:Label ID="lblError" runat="server" />
    </form>
</body>
</html>
