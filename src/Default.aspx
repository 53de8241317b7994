<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Default.aspx.cs" Inherits="_Default" %>
<%-- Stand-in for the full application's sign-in and its company, segment and settlement choice,
     which are not among these files: it sets the session keys the pages read and links to them. --%>
<!DOCTYPE html>
<html>
<head runat="server"><title>Back office</title>
    <script type="text/javascript">
        // The edit window the stamp-duty rates page opens in; FORates closes it after a save.
        var editwin = {
            open: function () { document.getElementById('editframe').style.display = ''; },
            close: function () { document.getElementById('editframe').style.display = 'none'; location.replace(location.href); }
        };
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <p>User <asp:DropDownList ID="ddlUser" runat="server" DataTextField="user_name" DataValueField="user_id" />
        Company <asp:DropDownList ID="ddlCompany" runat="server" DataTextField="cmp_name" DataValueField="cmp_internalid" />
        Segment <asp:DropDownList ID="ddlSegment" runat="server" DataTextField="seg_name" DataValueField="seg_id" />
        Settlement <asp:DropDownList ID="ddlSettlement" runat="server" DataTextField="name" DataValueField="settno" />
        IFS <asp:DropDownList ID="ddlIFS" runat="server" DataTextField="ifs_name" DataValueField="ifs_code" />
        <asp:Button ID="btnSignIn" runat="server" Text="Sign in" OnClick="btnSignIn_Click" /></p>
        <asp:Panel ID="pnlPages" runat="server" Visible="false">
            <p>Signed in as <asp:Label ID="lblUser" runat="server" /></p>
            <ul>
                <li><a href="management/mktratechange.aspx">Market rate change</a></li>
                <li><a href="management/IFS_FundManagers.aspx">IFS fund managers</a></li>
                <li><a href="management/Import_cdslBODetails.aspx">CDSL client import</a></li>
                <li><a href="management/Stamp/FORates.aspx?id=ADD" target="editframe" onclick="editwin.open()">New stamp duty rates</a></li>
                <asp:Repeater ID="rptRates" runat="server"><ItemTemplate>
                <li><a href="management/Stamp/FORates.aspx?id=<%# Eval("StampRates_ID") %>" target="editframe" onclick="editwin.open()">Stamp duty rates <%# Eval("StampRates_ID") %> from <%# Eval("StampRates_DateFrom", "{0:dd-MM-yyyy}") %></a></li>
                </ItemTemplate></asp:Repeater>
                <li><a href="management/BrkCharges/dgcx.aspx?onoff=Off">DGCX charges (General off)</a></li>
                <li><a href="management/BrkCharges/dgcx.aspx?onoff=on">DGCX charges (General on)</a></li>
            </ul>
            <iframe id="editframe" name="editframe" style="display:none; width:100%; height:600px"></iframe>
        </asp:Panel>
    </form>
</body>
</html>
