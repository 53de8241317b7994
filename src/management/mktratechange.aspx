<%@ Page Language="C#" AutoEventWireup="true" CodeFile="mktratechange.aspx.cs" Inherits="management_mktratechange" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Market rate change</title>
    <script type="text/javascript">
        function SignOff() { window.location = '/Default.aspx'; }
        function Page_Load() { document.getElementById('series').style.display = document.getElementById('rdInstrumentAll').checked ? 'none' : ''; }
        // Sends the ticked series as "Scrips~id;name,id;name".
        function SendScrips() {
            var ticked = [], boxes = document.getElementById('series').getElementsByTagName('input');
            for (var i = 0; i < boxes.length; i++) if (boxes[i].checked) ticked.push(boxes[i].value);
            CallServer('Scrips~' + ticked.join(','), '');
        }
        function ReceiveServerData(rValue) {
            var names = rValue.split('~')[1].split(',');
            for (var i = 0; i < names.length; i++) names[i] = names[i].split(';')[1];
            document.getElementById('chosen').innerHTML = 'Chosen: ' + names.join(', ');
        }
        function Message(n) {
            if (n == 1) alert('No trade of the chosen series on this date.');
            if (n == 2) alert('The date is not within the settlement.');
            if (n == 3) alert('No such settlement in this segment.');
        }
        function DISPLAY(date) { document.getElementById('shown').innerHTML = 'Trades of ' + date; }
        function tabindexset(id) { var box = document.getElementById(id); if (box) box.focus(); }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <p>Date <dxe:ASPxDateEdit ID="dtFor" runat="server" /></p>
        <p><asp:RadioButton ID="rdInstrumentAll" runat="server" GroupName="Instrument" Text="All" Checked="true" onclick="Page_Load()" />
        <asp:RadioButton ID="rdInstrumentSelected" runat="server" GroupName="Instrument" Text="Selected" onclick="Page_Load()" /></p>
        <div id="series">
            <asp:Repeater ID="rptSeries" runat="server" DataSourceID="dsSeries"><ItemTemplate>
                <label><input type="checkbox" value="<%# Eval("Equity_SeriesID") %>;<%# Eval("Equity_TickerSymbol") %>" onclick="SendScrips()" /><%# Eval("Equity_TickerSymbol") %></label>
            </ItemTemplate></asp:Repeater>
            <span id="chosen"></span>
        </div>
        <asp:SqlDataSource ID="dsSeries" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
            SelectCommand="select Equity_SeriesID, Equity_TickerSymbol from Master_Equity where Equity_ExchSegmentID = @segment order by Equity_TickerSymbol">
            <SelectParameters><asp:SessionParameter Name="segment" SessionField="ExchangeSegmentID" /></SelectParameters>
        </asp:SqlDataSource>
        <p><asp:Button ID="btn_show" runat="server" Text="Show" OnClick="btn_show_Click" /> <span id="shown"></span></p>
        <asp:GridView ID="grdmktrate" runat="server" AutoGenerateColumns="false">
            <Columns>
                <asp:TemplateField HeaderText="Trade"><ItemTemplate><asp:Label ID="lblCustTransactionID" runat="server" Text='<%# Eval("CustTransactionID") %>' /></ItemTemplate></asp:TemplateField>
                <asp:BoundField DataField="ClientName" HeaderText="Client" />
                <asp:BoundField DataField="Series" HeaderText="Series" />
                <asp:TemplateField HeaderText="Quantity"><ItemTemplate><asp:TextBox ID="txtUnitPriceQuantity" runat="server" ReadOnly="true" Text='<%# Eval("UnitPriceQuantity") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Market rate"><ItemTemplate><asp:TextBox ID="txtUnitPric" runat="server" AutoPostBack="true" OnTextChanged="txtUnitPric_TextChanged" Text='<%# Eval("UnitPric") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Market value"><ItemTemplate><asp:TextBox ID="txtMarketValue" runat="server" ReadOnly="true" Text='<%# Eval("MarketValue") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Exchange trade"><ItemTemplate><asp:Label ID="lblExchangeTradesID" runat="server" Text='<%# Eval("ExchangeTradesID") %>' /></ItemTemplate></asp:TemplateField>
            </Columns>
        </asp:GridView>
        <p><asp:Button ID="btnupdate" runat="server" Text="Update" OnClick="btnupdate_Click" /></p>
    </form>
</body>
</html>
