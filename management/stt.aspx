<%@ Page Language="C#" AutoEventWireup="true" Inherits="management_stt" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dx" %>
<html>
<head runat="server">
    <title>STT Rates</title>
    <script type="text/javascript" src="common.js"></script>
    <script type="text/javascript">
        function show(cls, on) { var r = document.getElementsByClassName(cls); for (var i = 0; i < r.length; i++) r[i].style.display = on ? '' : 'none'; }
        function display() { show('rates', true); }
        function displayfo() { show('fo', true); }
        function displaynotfo() { show('fo', false); }
        function displayaccount() { show('account', true); }
        function displaynotaccount() { show('account', false); }
        function ALERT(s) { alert('A rate for this date already exists.'); }
        function OnSegmentChanged(segment) { CallServer('Segment~' + document.getElementById('ddlcmpname').value, ''); }
        function ReceiveServerData(rv) { if (rv == 'Segment~N') alert('The company has no exchange segment.'); }
        function textValidation() { if (document.getElementById('Dateedit').value != '') return true; alert('Please enter the date.'); return false; }
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <table>
        <tr><td>Company</td><td><dx:ASPxComboBox ID="ddlcmpname" runat="server" DataSourceID="CompanySource" DataTextField="cmp_name" DataValueField="cmp_internalid" /></td></tr>
        <tr><td>Segment</td><td><dx:ASPxComboBox ID="ddlsegment" runat="server" DataSourceID="SegmentSource" DataTextField="seg" DataValueField="exch_internalId" /></td></tr>
        <tr><td>Charge group</td><td><asp:TextBox ID="txtGroup" runat="server" autocomplete="off" /><asp:TextBox ID="txtGroup_hidden" runat="server" style="display:none" /></td></tr>
        <tr><td>Date from</td><td><dx:ASPxDateEdit ID="Dateedit" runat="server" /></td></tr>
        <tr class="rates"><td>Delivery purchase</td><td><dx:ASPxTextBox ID="txtdelpurchase" runat="server" /></td></tr>
        <tr class="rates"><td>Delivery sale</td><td><dx:ASPxTextBox ID="txtdelsale" runat="server" /></td></tr>
        <tr class="rates"><td>Square off</td><td><dx:ASPxTextBox ID="txtsoff" runat="server" /></td></tr>
        <tr class="rates"><td>Delivery purchase (ETF)</td><td><dx:ASPxTextBox ID="txtdelpurchaseETF" runat="server" /></td></tr>
        <tr class="rates"><td>Delivery sale (ETF)</td><td><dx:ASPxTextBox ID="txtdelsaleETF" runat="server" /></td></tr>
        <tr class="rates"><td>Square off (ETF)</td><td><dx:ASPxTextBox ID="txtsoffETF" runat="server" /></td></tr>
        <tr class="rates"><td>On auction</td><td><dx:ASPxComboBox ID="ddlauction" runat="server"><Items><asp:ListItem>Yes</asp:ListItem><asp:ListItem>No</asp:ListItem></Items></dx:ASPxComboBox></td></tr>
        <tr class="fo"><td>Futures purchase</td><td><dx:ASPxTextBox ID="txtfpurchase" runat="server" /></td></tr>
        <tr class="fo"><td>Futures sale</td><td><dx:ASPxTextBox ID="txtfsale" runat="server" /></td></tr>
        <tr class="fo"><td>Futures expiry</td><td><dx:ASPxTextBox ID="txtfexpiry" runat="server" /></td></tr>
        <tr class="fo"><td>Options basis</td><td><asp:DropDownList ID="ddlbasis" runat="server"><asp:ListItem Value="P">Premium</asp:ListItem><asp:ListItem Value="S">Strike</asp:ListItem></asp:DropDownList></td></tr>
        <tr class="fo"><td>Options purchase</td><td><dx:ASPxTextBox ID="txtopurchase" runat="server" /></td></tr>
        <tr class="fo"><td>Options sale</td><td><dx:ASPxTextBox ID="txtosale" runat="server" /></td></tr>
        <tr class="fo"><td>Final settlement</td><td><dx:ASPxTextBox ID="txtfsrate" runat="server" /></td></tr>
        <tr class="fo"><td>Final settlement basis</td><td><asp:DropDownList ID="ddlfinalbasis" runat="server"><asp:ListItem Value="P">Premium</asp:ListItem><asp:ListItem Value="S">Strike</asp:ListItem></asp:DropDownList></td></tr>
        <tr class="fo"><td>Index futures purchase</td><td><dx:ASPxTextBox ID="txtfpurchase_othr" runat="server" /></td></tr>
        <tr class="fo"><td>Index futures sale</td><td><dx:ASPxTextBox ID="txtfsale_othr" runat="server" /></td></tr>
        <tr class="fo"><td>Index futures expiry</td><td><dx:ASPxTextBox ID="txtfexpiry_othr" runat="server" /></td></tr>
        <tr class="fo"><td>Index options basis</td><td><asp:DropDownList ID="ddlbasis_othr" runat="server"><asp:ListItem Value="P">Premium</asp:ListItem><asp:ListItem Value="S">Strike</asp:ListItem></asp:DropDownList></td></tr>
        <tr class="fo"><td>Index options purchase</td><td><dx:ASPxTextBox ID="txtopurchase_othr" runat="server" /></td></tr>
        <tr class="fo"><td>Index options sale</td><td><dx:ASPxTextBox ID="txtosale_othr" runat="server" /></td></tr>
        <tr class="fo"><td>Index final settlement</td><td><dx:ASPxTextBox ID="txtfsrate_othr" runat="server" /></td></tr>
        <tr class="fo"><td>Index final settlement basis</td><td><asp:DropDownList ID="ddlfinalbasis_othr" runat="server"><asp:ListItem Value="P">Premium</asp:ListItem><asp:ListItem Value="S">Strike</asp:ListItem></asp:DropDownList></td></tr>
        <tr><td>Applicable for</td><td><dx:ASPxComboBox ID="ddlcharge" runat="server" onchange="if (this.value == 'None') displaynotaccount(); else displayaccount();"><Items><asp:ListItem>All</asp:ListItem><asp:ListItem>Clients</asp:ListItem><asp:ListItem>Pro</asp:ListItem><asp:ListItem>None</asp:ListItem></Items></dx:ASPxComboBox></td></tr>
        <tr class="account"><td>Realised account</td><td><dx:ASPxComboBox ID="ddlrmainacc" runat="server" DataSourceID="AccountSource" DataTextField="MainAccount_Name" DataValueField="MainAccount_AccountCode" AppendDataBoundItems="true" /></td></tr>
        <tr class="account"><td>Unrealised account</td><td><dx:ASPxComboBox ID="ddlunracc" runat="server" DataSourceID="AccountSource" DataTextField="MainAccount_Name" DataValueField="MainAccount_AccountCode" AppendDataBoundItems="true" /></td></tr>
        <tr class="account"><td>Pro account</td><td><dx:ASPxComboBox ID="ddlproacc" runat="server" DataSourceID="AccountSource" DataTextField="MainAccount_Name" DataValueField="MainAccount_AccountCode" AppendDataBoundItems="true" /></td></tr>
    </table>
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
    <asp:SqlDataSource ID="CompanySource" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>" SelectCommand="select cmp_internalid, cmp_name from tbl_master_company order by cmp_name" />
    <asp:SqlDataSource ID="SegmentSource" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>" SelectCommand="select exch_internalId, exch_exchId + ' - ' + exch_segmentId as seg from tbl_master_companyExchange where exch_compId=@company order by exch_internalId">
        <SelectParameters><asp:SessionParameter Name="company" SessionField="LastCompany" /></SelectParameters>
    </asp:SqlDataSource>
    <asp:SqlDataSource ID="AccountSource" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>" SelectCommand="select MainAccount_AccountCode, MainAccount_Name from Master_MainAccount order by MainAccount_Name" />
    </form>
</body>
</html>
