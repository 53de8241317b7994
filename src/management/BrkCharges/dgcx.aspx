<%@ Page Language="C#" AutoEventWireup="true" CodeFile="dgcx.aspx.cs" Inherits="management_BrkCharges_dgcx" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxTabControl" TagPrefix="dxtc" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>DGCX Charges</title></head>
<body>
    <form id="form1" runat="server">
        <dxtc:ASPxPageControl ID="ASPxPageControl1" runat="server">
            <TabPages>
                <dxtc:TabPage Name="General" Text="General">
                    <ContentTemplate>DGCX brokerage charges: general settings.</ContentTemplate>
                </dxtc:TabPage>
            </TabPages>
        </dxtc:ASPxPageControl>
    </form>
</body>
</html>
