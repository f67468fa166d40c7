<%@ Page Language="C#" AutoEventWireup="true" Inherits="management_frontendexports_ODIN" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<html>
<head runat="server">
    <title>Front-end Exports</title>
    <script type="text/javascript" src="common.js"></script>
    <script type="text/javascript">
        function $(id) { return document.getElementById(id); }
        function Page_Load() { $('trtaw').style.display = $('DDLformat').value == 'TAW' ? '' : 'none'; }
        function insert() { $('DDLexport').value = '10'; }
        function insert_DDLexport(n) { $('DDLexport').value = n; }
        function setparam() { $('DDLexport').value = '11'; }
        function norecord() { alert('No Record Found.'); }
        function CallServer(arg, context) { <%= ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context") %>; }
        // "Kind~id;name,..." of the ids typed into txtSelection goes to the server; the answer's list fills HiddenField_Kind.
        function SelectionDone() {
            var items = $('txtSelection').value.split(',').map(function (id) { return id + ';' + id; });
            CallServer($('cmbsearchOption').value + '~' + items.join(','), '');
        }
        function ReceiveServerData(rv) {
            var part = rv.split('~');
            $('HiddenField_' + (part[0] == 'Clients' ? 'Client' : part[0])).value = part[1];
        }
        // Fetches the data on the panel's callback; once it is ready, the show button writes the file.
        function Show() { GnrcCallBackPanel.PerformCallback($('DDLexport').value); }
        window.onload = function () {
            Page_Load();
            GnrcCallBackPanel.EndCallback = function (s) { if (s.cpIsSpData != null) $('btn_show').click(); };
        };
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <dxcp:ASPxCallbackPanel ID="GnrcCallBackPanel" runat="server" OnCallback="GnrcCallBackPanel_Callback">
    <table>
        <tr><td>Format</td><td><asp:DropDownList ID="DDLformat" runat="server" onchange="Page_Load();"><asp:ListItem>ODIN</asp:ListItem><asp:ListItem>Odinfront</asp:ListItem><asp:ListItem>NEAT</asp:ListItem><asp:ListItem>TAW</asp:ListItem></asp:DropDownList></td></tr>
        <tr id="trtaw"><td>TAW file</td><td><select onchange="$('HiddenField_WhichTAWType').value = this.value;"><option value="">Client master</option><option value="TAW_POS">Position limits</option></select></td></tr>
        <tr><td>Export</td><td><asp:DropDownList ID="DDLexport" runat="server">
            <asp:ListItem Value="0">Investor client addition</asp:ListItem><asp:ListItem Value="1">Investor client modification</asp:ListItem>
            <asp:ListItem Value="2">Investor clients (comma)</asp:ListItem><asp:ListItem Value="4">Holding with collateral</asp:ListItem>
            <asp:ListItem Value="5">T1 holding</asp:ListItem><asp:ListItem Value="8">Client segment</asp:ListItem>
            <asp:ListItem Value="9">Client product</asp:ListItem><asp:ListItem Value="10">Investor client segment</asp:ListItem>
            <asp:ListItem Value="11">Manual position</asp:ListItem></asp:DropDownList></td></tr>
        <tr><td>Date</td><td><dxe:ASPxDateEdit ID="dtdate" runat="server" EditFormatString="dd-MM-yyyy" /></td></tr>
        <tr><td>Group by</td><td><asp:DropDownList ID="ddlGroup" runat="server"><asp:ListItem Value="0">Branch</asp:ListItem><asp:ListItem Value="1">Group</asp:ListItem><asp:ListItem Value="2">Branch Group</asp:ListItem></asp:DropDownList>
            <asp:DropDownList ID="ddlgrouptype" runat="server" DataSourceID="GroupTypes" DataTextField="gpm_Type" DataValueField="gpm_Type" AppendDataBoundItems="true"><asp:ListItem Value="0">Select GroupType</asp:ListItem></asp:DropDownList></td></tr>
        <tr><td>Branches / groups</td><td><asp:RadioButton ID="rdbranchAll" runat="server" GroupName="branch" Checked="true" Text="All branches" /> <input type="radio" name="branch" value="selected" />Selected
            <asp:RadioButton ID="rdddlgrouptypeAll" runat="server" GroupName="group" Checked="true" Text="All groups" /> <input type="radio" name="group" value="selected" />Selected</td></tr>
        <tr><td>Segments</td><td><asp:RadioButton ID="rdbSegmentAll" runat="server" GroupName="segment" Checked="true" Text="All" /> <input type="radio" name="segment" value="selected" />Selected</td></tr>
        <tr><td>Clients</td><td><asp:RadioButton ID="rdbClientALL" runat="server" GroupName="client" Checked="true" Text="All" />
            <asp:RadioButton ID="radPOAClient" runat="server" GroupName="client" Text="POA" /><asp:RadioButton ID="rdbClientSelected" runat="server" GroupName="client" Text="Selected" /></td></tr>
        <tr><td>Select</td><td><select id="cmbsearchOption"><option>Clients</option><option>Group</option><option>Branch</option><option>Segment</option><option>BranchGroup</option></select>
            <input type="text" id="txtSelection" /> <input type="button" value="Done" onclick="SelectionDone();" /></td></tr>
    </table>
    </dxcp:ASPxCallbackPanel>
    <asp:HiddenField ID="HiddenField_Segment" runat="server" /><asp:HiddenField ID="HiddenField_Client" runat="server" />
    <asp:HiddenField ID="HiddenField_Group" runat="server" /><asp:HiddenField ID="HiddenField_Branch" runat="server" />
    <asp:HiddenField ID="HiddenField_BranchGroup" runat="server" /><asp:HiddenField ID="HiddenField_WhichTAWType" runat="server" />
    <asp:SqlDataSource ID="GroupTypes" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>" SelectCommand="select distinct gpm_Type from tbl_master_groupmaster order by gpm_Type" />
    <input type="button" value="Show" onclick="Show();" />
    <asp:Button ID="btn_show" runat="server" OnClick="btn_show_Click" style="display:none" />
    </form>
</body>
</html>
