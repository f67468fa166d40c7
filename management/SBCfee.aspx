<%@ Page Language="C#" AutoEventWireup="true" Inherits="management_SBCfee" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<html>
<head id="Head1" runat="server">
    <title>SBC Fee</title>
    <script type="text/javascript" src="common.js"></script>
    <script type="text/javascript">
        function show(id, on) { var e = document.getElementById(id); if (e) e.style.display = on ? '' : 'none'; }
        function display() { show('ratetable', true); }
        function displayt() { show('trtrancharge', true); }
        function displaynott() { show('trtrancharge', false); }
        function displayaccount() { show('accfor', true); show('trtranclient', true); show('trtrancharge', true); }
        function displayaccount1() { show('accfor', true); show('trtranclient', true); show('trtrancharge', false); }
        function displaynotaccount() { show('accfor', false); show('trtranclient', false); show('trtrancharge', false); }
        function displaysubclient() { show('tdrsubacc', true); }
        function displaysubclientnot() { show('tdrsubacc', false); }
        function displaytax() { show('tdunsubacc', true); }
        function displaytaxnot() { show('tdunsubacc', false); }
        function ALERT(s) { alert('An SBC fee for this date already exists.'); }
        function ReceiveServerData(rv) {
            var part = rv.split('~');
            if (part[0] == 'AccRel') { if (part[1] == 'Y') { displaysubclient(); setTimeout(function () { ddlrsubacc.PerformCallback(document.getElementById('ddlrmainacc').value); }); } else displaysubclientnot(); }
            if (part[0] == 'AccUnRel') { if (part[1] == 'Y') { displaytax(); setTimeout(function () { ddlunrsubacc.PerformCallback(document.getElementById('ddlunracc').value); }); } else displaytaxnot(); }
            if (part[0] == 'Segment' && part[1] == 'N') alert('The company has no exchange segment.');
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <table id="ratetable">
        <tr><td><dxe:ASPxLabel ID="ASPxLabel1" runat="server" Text="Company" /></td>
            <td><dxe:ASPxComboBox ID="ddlcmpname" runat="server" DataSourceID="AccessDataSourceCompany" DataTextField="cmp_name" DataValueField="cmp_internalid" /></td></tr>
        <tr><td id="tdlevelsegment" runat="server"><dxe:ASPxLabel ID="ASPxLabel5" runat="server" Text="Segment" /></td>
            <td id="tdsegment" runat="server"><dxe:ASPxComboBox ID="ddlsegment" runat="server" DataSourceID="AccessDataSourcesegment" DataTextField="seg" DataValueField="exch_internalId" /></td></tr>
        <tr><td><dxe:ASPxLabel ID="lbl6" runat="server" Text="Charge group" /></td>
            <td><asp:TextBox ID="txtGroup" runat="server" autocomplete="off" /><asp:TextBox ID="txtGroup_hidden" runat="server" style="display:none" /></td></tr>
        <tr><td><dxe:ASPxLabel ID="ASPxLabel2" runat="server" Text="Date from" /></td>
            <td><asp:TextBox ID="txtdate" runat="server" Visible="false" /><asp:Image ID="Image1" runat="server" Visible="false" /><dxe:ASPxDateEdit ID="Dateedit" runat="server" /></td></tr>
        <tr><td id="td_old" runat="server"><dxe:ASPxLabel ID="ASPxLabel3" runat="server" Text="Rate" /></td>
            <td id="td_fo" runat="server"><dxe:ASPxLabel ID="ASPxLabel97" runat="server" Text="Futures rate" /></td>
            <td><dxe:ASPxTextBox ID="txtrate" runat="server" /></td></tr>
        <tr><td id="td_oldfo" runat="server"><dxe:ASPxLabel ID="ASPxLabel30" runat="server" Text="Options rate" /></td>
            <td><dxe:ASPxTextBox ID="txtrate1" runat="server" /></td></tr>
        <tr><td><dxe:ASPxLabel ID="ASPxLabel4" runat="server" Text="Service tax applicable" /></td>
            <td><dxe:ASPxComboBox ID="ddltaxapp" runat="server" onchange="if (this.value == 'Yes') displayt(); else displaynott();"><Items><asp:ListItem>Yes</asp:ListItem><asp:ListItem>No</asp:ListItem></Items></dxe:ASPxComboBox></td></tr>
        <tr><td><dxe:ASPxLabel ID="ASPxLabel10" runat="server" Text="Applicable for" /></td>
            <td><dxe:ASPxComboBox ID="cmbcharge" runat="server" onchange="if (this.value == 'None') displaynotaccount(); else if (document.getElementById('ddltaxapp').value == 'Yes') displayaccount(); else displayaccount1();"><Items><asp:ListItem>All</asp:ListItem><asp:ListItem>Clients</asp:ListItem><asp:ListItem>Pro</asp:ListItem><asp:ListItem>None</asp:ListItem></Items></dxe:ASPxComboBox></td></tr>
        <tr id="accfor" runat="server"><td colspan="2"><dxe:ASPxLabel ID="ASPxLabel40" runat="server" Text="Accounts" /></td></tr>
        <tr id="trtranclient" runat="server"><td><dxe:ASPxLabel ID="ASPxLabel11" runat="server" Text="SBC account" /></td>
            <td><dxe:ASPxComboBox ID="ddlrmainacc" runat="server" DataSourceID="AccessDataSourceaccount" DataTextField="MainAccount_Name" DataValueField="MainAccount_AccountCode" AppendDataBoundItems="true" onchange="CallServer('AccRel~' + this.value, '');" /></td>
            <td id="tdrsubacc" runat="server"><dxe:ASPxComboBox ID="ddlrsubacc" runat="server" DataSourceID="AccessDataSourceSubAcc" DataTextField="SubAccount_Name" DataValueField="SubAccount_Code" OnCallback="ddlrsubacc_Callback" /></td></tr>
        <tr id="trtrancharge" runat="server"><td><dxe:ASPxLabel ID="ASPxLabel7" runat="server" Text="Service tax account" /></td>
            <td><dxe:ASPxComboBox ID="ddlunracc" runat="server" DataSourceID="AccessDataSourceaccount" DataTextField="MainAccount_Name" DataValueField="MainAccount_AccountCode" AppendDataBoundItems="true" onchange="CallServer('AccUnRel~' + this.value, '');" /></td>
            <td id="tdunsubacc" runat="server"><dxe:ASPxComboBox ID="ddlunrsubacc" runat="server" DataSourceID="AccessDataSourceSubAcc" DataTextField="SubAccount_Name" DataValueField="SubAccount_Code" OnCallback="ddlunrsubacc_Callback" /></td></tr>
    </table>
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
    <asp:SqlDataSource ID="AccessDataSourceCompany" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>" SelectCommand="select cmp_internalid, cmp_name from tbl_master_company order by cmp_name" />
    <asp:SqlDataSource ID="AccessDataSourcesegment" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>" SelectCommand="select exch_internalId, exch_exchId + ' - ' + exch_segmentId as seg from tbl_master_companyExchange where exch_compId=@company order by exch_internalId">
        <SelectParameters><asp:SessionParameter Name="company" SessionField="LastCompany" /></SelectParameters>
    </asp:SqlDataSource>
    <asp:SqlDataSource ID="AccessDataSourceaccount" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>" SelectCommand="select MainAccount_AccountCode, MainAccount_Name from Master_MainAccount order by MainAccount_Name" />
    <asp:SqlDataSource ID="AccessDataSourceSubAcc" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>" SelectCommand="select SubAccount_Code, SubAccount_Name from Master_SubAccount where SubAccount_MainAcReferenceID=@MainAccount order by SubAccount_Name">
        <SelectParameters><asp:Parameter Name="MainAccount" /></SelectParameters>
    </asp:SqlDataSource>
    </form>
</body>
</html>
