<%@ Control Language="C#" %>
<script runat="server">
    // The DetailsView keeps the proposal's fields in ViewState across postbacks.
    public QuasaLia.WAModel.Projects.ProjectProposal Proposal
    {
        set
        {
            dvProposal.DataSource = new[] { value };
            dvProposal.DataBind();
        }
    }
</script>
<asp:DetailsView ID="dvProposal" runat="server" AutoGenerateRows="false">
    <Fields>
        <asp:BoundField DataField="ProposalID" HeaderText="提议编号" />
        <asp:BoundField DataField="UserID" HeaderText="提议者" />
        <asp:BoundField DataField="Status" HeaderText="状态" />
    </Fields>
</asp:DetailsView>
