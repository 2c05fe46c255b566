<%@ Page Language="C#" AutoEventWireup="true" CodeFile="ProposalDetail.aspx.cs" Inherits="ProjectApplication_ProposalDetail" %>
<%@ Register Src="~/Controls/ProposalDetail.ascx" TagPrefix="uc" TagName="ProposalDetail" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>提议详情</title>
</head>
<body>
    <form id="form1" runat="server">
        <uc:ProposalDetail ID="pd1" runat="server" />
        <p>拒绝原因：<asp:TextBox ID="txtRemark" runat="server" TextMode="MultiLine" /></p>
        <asp:Button ID="btnApproved" runat="server" Text="批准" OnClick="btnApproved_Click" />
        <asp:Button ID="btnRefused" runat="server" Text="拒绝" OnClick="btnRefused_Click" />
        <asp:Button ID="btnAuthencate" runat="server" Text="认证信息" OnClick="btnAuthencate_Click" />
        <asp:LinkButton ID="lbtnBack" runat="server" Text="返回列表" OnClick="lbtnBack_Click" />
    </form>
</body>
</html>
