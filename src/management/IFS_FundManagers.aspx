<%@ Page Language="C#" AutoEventWireup="true" CodeFile="IFS_FundManagers.aspx.cs" Inherits="management_IFS_FundManagers" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>IFS fund managers</title>
    <script type="text/javascript" src="../js/AjaxList.js"></script>
    <script type="text/javascript">
        function SignOff() { window.location = '/Default.aspx'; }
        function RefreshPage() { window.location.href = window.location.href; }
        function OldState() { grid.CancelEdit(); }
        function DeleteRow(id) { if (confirm('Delete this fund manager?')) grid.PerformCallback('Delete~' + id); }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <p>User <asp:Label ID="lblName" runat="server" /><asp:HiddenField ID="hdnRights" runat="server" /></p>
        <p><a href="javascript:grid.AddNewRow()">New</a></p>
        <dxwgv:ASPxGridView ID="IFSFMDetailsGrid" runat="server" DataSourceID="dsFundManagers" KeyFieldName="FundManager_ID" ClientInstanceName="grid"
            OnHtmlEditFormCreated="IFSFMDetailsGrid_HtmlEditFormCreated" OnRowInserting="IFSFMDetailsGrid_RowInserting" OnRowUpdating="IFSFMDetailsGrid_RowUpdating"
            OnRowValidating="IFSFMDetailsGrid_RowValidating" OnCustomCallback="IFSFMDetailsGrid_CustomCallback" OnCustomJSProperties="IFSFMDetailsGrid_CustomJSProperties">
            <Columns>
                <dxwgv:GridViewDataTextColumn FieldName="FundManager_Name" Caption="Fund manager" />
                <dxwgv:GridViewDataTextColumn FieldName="DateFrom" Caption="From" FormatString="{0:dd-MM-yyyy}" />
                <dxwgv:GridViewDataTextColumn FieldName="DateTo" Caption="To" FormatString="{0:dd-MM-yyyy}" />
                <dxwgv:GridViewDataTextColumn Caption="">
                    <DataItemTemplate><a href="javascript:grid.StartEditRow(<%# Container.DataItemIndex %>)">Edit</a>
                        <a href="javascript:DeleteRow('<%# Eval("FundManager_ID") %>')">Delete</a></DataItemTemplate>
                </dxwgv:GridViewDataTextColumn>
            </Columns>
            <Templates>
                <EditForm>
                    Fund manager <asp:TextBox ID="txtFundManager" runat="server" Text='<%# Eval("FundManager_Name") %>' />
                    <asp:TextBox ID="txtFundManager_hidden" runat="server" Text='<%# Bind("FM") %>' style="display:none" />
                    From <dxe:ASPxDateEdit ID="txtDateFrom" runat="server" EditFormatString="dd-MM-yyyy" Value='<%# Bind("DateFrom") %>' />
                    To <dxe:ASPxDateEdit ID="txtDateTo" runat="server" EditFormatString="dd-MM-yyyy" Value='<%# Bind("DateTo") %>' />
                    <asp:Label ID="lblId" runat="server" Text='<%# Eval("FundManager_ID") %>' style="display:none" />
                    <asp:Label ID="lblFundManagerErrorMsg" runat="server" Text="Please choose a fund manager." ForeColor="Red" Visible="false" />
                    <asp:Button ID="btnUpdate" runat="server" Text="Save" OnClick="btnUpdate_Click" />
                    <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
                    <a href="javascript:grid.UpdateEdit()">Update</a>
                </EditForm>
            </Templates>
        </dxwgv:ASPxGridView>
        <datalist id="FundManager"><asp:Repeater ID="rptFundManager" runat="server" DataSourceID="dsContacts"><ItemTemplate><option value="<%# Eval("cnt_name") %>" data-id="<%# Eval("cnt_internalId") %>"></option></ItemTemplate></asp:Repeater></datalist>
        <asp:SqlDataSource ID="dsContacts" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>" SelectCommand="select cnt_internalId, cnt_name from tbl_master_contact where cnt_contactType = 'FM' order by cnt_name" />
        <asp:SqlDataSource ID="dsFundManagers" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
            SelectCommand="PRC_IFSFMINSERTUPDATEFETCHDELETE" SelectCommandType="StoredProcedure"
            InsertCommand="insert into Trans_FundManager (FundManager_Company, FundManager_Segment, FundManager_IfsCode, FundManager_FMID, FundManager_DateFrom, FundManager_DateTo, FundManager_CreateUser, FundManager_CreateDateTime) values (@Company, @Segment, @IfsCode, @FM, @DateFrom, @DateTo, @UserId, getdate())"
            UpdateCommand="update Trans_FundManager set FundManager_FMID = @FM, FundManager_DateFrom = @DateFrom, FundManager_DateTo = @DateTo, FundManager_ModifyUser = @UserId, FundManager_ModifyDateTime = getdate() where FundManager_ID = @FundManager_ID">
            <SelectParameters>
                <asp:Parameter Name="ACTION" DefaultValue="IFSFMFetch" />
                <asp:SessionParameter Name="FUNDMANAGER_IFSCODE" SessionField="KeyVal_InternalID_New" />
            </SelectParameters>
            <InsertParameters>
                <asp:SessionParameter Name="Company" SessionField="LastCompany" />
                <asp:SessionParameter Name="Segment" SessionField="userlastsegment" />
                <asp:SessionParameter Name="IfsCode" SessionField="KeyVal_InternalID_New" />
                <asp:SessionParameter Name="UserId" SessionField="userid" />
            </InsertParameters>
            <UpdateParameters><asp:SessionParameter Name="UserId" SessionField="userid" /></UpdateParameters>
        </asp:SqlDataSource>
    </form>
</body>
</html>
