<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Import_cdslBODetails.aspx.cs" Inherits="management_Import_cdslBODetails" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Import CDSL BO details</title>
    <script type="text/javascript">
        function SignOff() { window.location = '/Default.aspx'; }
        // Fits the frame that shows this page to its content.
        function height() { if (window.frameElement) window.frameElement.height = document.body.scrollHeight; }
    </script>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <p>File <asp:FileUpload ID="OFDSelectFile" runat="server" />
        Format <asp:DropDownList ID="ddlChooseFormat" runat="server">
            <asp:ListItem Value="DPA5">DPA5 (BO details)</asp:ListItem>
            <asp:ListItem Value="DPB9">DPB9 (client master)</asp:ListItem>
        </asp:DropDownList>
        <asp:CheckBox ID="CheckBox1" runat="server" Text="Import signatures" /></p>
        <p><asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" /></p>
        <p><asp:Label ID="importstatus" runat="server" /></p>
    </form>
</body>
</html>
