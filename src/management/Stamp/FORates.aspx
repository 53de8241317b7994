<%@ Page Language="C#" AutoEventWireup="true" CodeFile="FORates.aspx.cs" Inherits="management_Stamp_FORates" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Stamp duty rates</title>
    <script type="text/javascript" src="../../js/AjaxList.js"></script>
    <script type="text/javascript">
        function SignOff() { window.location = '/Default.aspx'; }
        function show(id, on) { document.getElementById(id).style.display = on ? '' : 'none'; }
        function display() { show('editing', true); }
        function displayfo() { show('foRows', true); show('cmRows', false); }
        function displaynotfo() { show('foRows', false); show('cmRows', true); }
        function displayaccount() { show('accRows', true); }
        function displaynotaccount() { show('accRows', false); }
        function OnSegmentChanged(name) { if (/FO|COMM|CD/.test(name)) displayfo(); else displaynotfo(); }
        function OnChargeChanged(s) { if (s.options[s.selectedIndex].text == 'None') displaynotaccount(); else displayaccount(); }
        // Refuses the save while a rate box holds something that is not a number.
        function textValidation() {
            var boxes = document.querySelectorAll('#cmRows input, #foRows input');
            for (var i = 0; i < boxes.length; i++) {
                if (boxes[i].value != '' && isNaN(boxes[i].value)) {
                    alert('Rates must be numbers.'); boxes[i].focus(); return false;
                }
            }
            return true;
        }
        function ALERT() { alert('Rates from this date already exist for this company, segment and group.'); }
        function ReceiveServerData(rValue) { if (rValue == 'Segment~N') alert('This company trades in no segment.'); }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <p id="editing" style="display:none">Editing stored rates: the date can't change.</p>
        <table id="rates">
            <tr><td>Company</td><td><dxe:ASPxComboBox ID="ddlcmpname" runat="server" DataSourceID="dsCompany" TextField="cmp_name" ValueField="cmp_internalid" onchange="CallServer('Segment~' + this.value, '')" /></td></tr>
            <tr><td>Segment</td><td><dxe:ASPxComboBox ID="ddlsegment" runat="server" DataSourceID="dsSegment" TextField="seg_name" ValueField="seg_id" onchange="OnSegmentChanged(this.options[this.selectedIndex].text)" /></td></tr>
            <tr><td>Date from</td><td><dxe:ASPxDateEdit ID="Dateedit" runat="server" /></td></tr>
            <tr><td>Charge group</td><td><asp:TextBox ID="txtGroup" runat="server" /><asp:TextBox ID="txtGroup_hidden" runat="server" style="display:none" />
                <datalist id="GroupHrchyCH"><asp:Repeater ID="rptGroup" runat="server" DataSourceID="dsGroup"><ItemTemplate><option value="<%# Eval("name") %>" data-id="<%# Eval("ChargeGroup_Code") %>"></option></ItemTemplate></asp:Repeater></datalist></td></tr>
            <tr><td>On auction</td><td><dxe:ASPxComboBox ID="ddlauction" runat="server"><Items><dxe:ListEditItem Text="Yes" Value="Yes" /><dxe:ListEditItem Text="No" Value="No" /></Items></dxe:ASPxComboBox></td></tr>
            <tbody id="cmRows">
                <tr><td>Delivery purchase / sale / square-off</td><td><asp:TextBox ID="txtdelpurchase" runat="server" /><asp:TextBox ID="txtdelsale" runat="server" /><asp:TextBox ID="txtsoff" runat="server" /></td></tr>
                <tr><td>ETF delivery purchase / sale / square-off</td><td><asp:TextBox ID="txtdelpurchaseETF" runat="server" /><asp:TextBox ID="txtdelsaleETF" runat="server" /><asp:TextBox ID="txtsoffETF" runat="server" /></td></tr>
            </tbody>
            <tbody id="foRows">
                <tr><td>Stock futures purchase / sale / expiry</td><td><asp:TextBox ID="txtfpurchase" runat="server" /><asp:TextBox ID="txtfsale" runat="server" /><asp:TextBox ID="txtfexpiry" runat="server" /></td></tr>
                <tr><td>Stock options basis, purchase / sale</td><td><asp:DropDownList ID="ddlbasis" runat="server"><asp:ListItem>Premium</asp:ListItem><asp:ListItem>Notional</asp:ListItem></asp:DropDownList><asp:TextBox ID="txtopurchase" runat="server" /><asp:TextBox ID="txtosale" runat="server" /></td></tr>
                <tr><td>Stock final settlement basis, rate</td><td><asp:DropDownList ID="ddlfinalbasis" runat="server"><asp:ListItem>Settlement</asp:ListItem><asp:ListItem>Notional</asp:ListItem></asp:DropDownList><asp:TextBox ID="txtfsrate" runat="server" /></td></tr>
                <tr><td>Index futures purchase / sale / expiry</td><td><asp:TextBox ID="txtfpurchase_othr" runat="server" /><asp:TextBox ID="txtfsale_othr" runat="server" /><asp:TextBox ID="txtfexpiry_othr" runat="server" /></td></tr>
                <tr><td>Index options basis, purchase / sale</td><td><asp:DropDownList ID="ddlbasis_othr" runat="server"><asp:ListItem>Premium</asp:ListItem><asp:ListItem>Notional</asp:ListItem></asp:DropDownList><asp:TextBox ID="txtopurchase_othr" runat="server" /><asp:TextBox ID="txtosale_othr" runat="server" /></td></tr>
                <tr><td>Index final settlement basis, rate</td><td><asp:DropDownList ID="ddlfinalbasis_othr" runat="server"><asp:ListItem>Settlement</asp:ListItem><asp:ListItem>Notional</asp:ListItem></asp:DropDownList><asp:TextBox ID="txtfsrate_othr" runat="server" /></td></tr>
            </tbody>
            <tr><td>Applicable for</td><td><dxe:ASPxComboBox ID="ddlcharge" runat="server" onchange="OnChargeChanged(this)"><Items><dxe:ListEditItem Text="All" Value="All" /><dxe:ListEditItem Text="Clients" Value="Clients" /><dxe:ListEditItem Text="Pro" Value="Pro" /><dxe:ListEditItem Text="None" Value="None" /></Items></dxe:ASPxComboBox></td></tr>
            <tbody id="accRows">
                <tr><td>Main / unrealised / pro account</td><td><dxe:ASPxComboBox ID="ddlrmainacc" runat="server" DataSourceID="dsAccount" TextField="MainAccount_AccountCode" ValueField="MainAccount_AccountCode" />
                    <dxe:ASPxComboBox ID="ddlunracc" runat="server" DataSourceID="dsAccount" TextField="MainAccount_AccountCode" ValueField="MainAccount_AccountCode" />
                    <dxe:ASPxComboBox ID="ddlproacc" runat="server" DataSourceID="dsAccount" TextField="MainAccount_AccountCode" ValueField="MainAccount_AccountCode" /></td></tr>
            </tbody>
        </table>
        <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
        <asp:SqlDataSource ID="dsCompany" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>" SelectCommand="select cmp_internalid, cmp_name from tbl_master_company order by cmp_name" />
        <asp:SqlDataSource ID="dsSegment" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>" SelectCommand="select seg_id, seg_name from tbl_master_segment order by seg_name" />
        <asp:SqlDataSource ID="dsAccount" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>" SelectCommand="select MainAccount_AccountCode from Master_MainAccount order by MainAccount_AccountCode" />
        <asp:SqlDataSource ID="dsGroup" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>" SelectCommand="select isnull(ChargeGroup_Name, '') + '[' + ChargeGroup_Code + ']' as name, ChargeGroup_Code from Master_ChargeGroup where ChargeGroup_Type = '2' order by ChargeGroup_Name" />
    </form>
</body>
</html>
