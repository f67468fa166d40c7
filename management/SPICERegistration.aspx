<%@ Page Language="C#" AutoEventWireup="true" Inherits="Management_SPICERegistration" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<html>
<head id="Head1" runat="server">
    <title>Demat Batch Registration</title>
    <script type="text/javascript" src="common.js"></script>
    <script type="text/javascript">
        function $(id) { return document.getElementById(id); }
        function Page_Load() { Display(); }
        function Display() { $('trgrouptype').style.display = $('ddlGroup').value == '1' ? '' : 'none'; }
        function NORECORD(n) { alert('No record found.'); }
        // "id;name" typed into txtSelectionID joins the list on Enter.
        function AddSelection(e) {
            if (e.keyCode != 13) return true;
            var part = $('txtSelectionID').value.split(';');
            $('lstSlection').add(new Option(part[1] || part[0], part[0]));
            $('txtSelectionID').value = '';
            return false;
        }
        function SelectionDone() {
            var items = [], list = $('lstSlection').options;
            for (var i = 0; i < list.length; i++) items.push(list[i].value + ';' + list[i].text);
            CallServer($('cmbsearchOption').value + '~' + items.join(','), '');
        }
        function ReceiveServerData(rv) {
            var part = rv.split('~');
            $('HiddenField_' + (part[0] == 'Clients' ? 'Client' : part[0])).value = part[1];
            $('lstSlection').length = 0;
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
    <table>
        <tr><td>Date</td><td><dxe:ASPxDateEdit ID="dtDate" runat="server" /></td></tr>
        <tr><td>Group by</td><td><asp:DropDownList ID="ddlGroup" runat="server" onchange="Display();"><asp:ListItem Value="0">Branch</asp:ListItem><asp:ListItem Value="1">Group</asp:ListItem></asp:DropDownList>
            <asp:RadioButton ID="rdbranchAll" runat="server" GroupName="branch" Checked="true" Text="All" /><asp:RadioButton ID="rdbranchSelected" runat="server" GroupName="branch" Text="Selected" /></td></tr>
        <tr id="trgrouptype"><td>Group type</td><td>
            <asp:UpdatePanel ID="UpdatePanel3" runat="server"><ContentTemplate><asp:DropDownList ID="ddlgrouptype" runat="server" /></ContentTemplate>
                <Triggers><asp:AsyncPostBackTrigger ControlID="btnhide" /></Triggers></asp:UpdatePanel>
            <asp:RadioButton ID="rdddlgrouptypeAll" runat="server" GroupName="grouptype" Checked="true" Text="All" /><asp:RadioButton ID="rdddlgrouptypeSelected" runat="server" GroupName="grouptype" Text="Selected" />
            <asp:Button ID="btnhide" runat="server" Text="Group types" OnClick="btnhide_Click" /></td></tr>
        <tr><td>Clients</td><td><asp:RadioButton ID="rdbClientALL" runat="server" GroupName="client" Checked="true" Text="All" /><asp:RadioButton ID="rdbClientSelected" runat="server" GroupName="client" Text="Selected" /></td></tr>
        <tr><td>Select</td><td><asp:DropDownList ID="cmbsearchOption" runat="server"><asp:ListItem>Clients</asp:ListItem><asp:ListItem>Group</asp:ListItem><asp:ListItem>Branch</asp:ListItem></asp:DropDownList>
            <asp:TextBox ID="txtSelectionID" runat="server" onkeydown="return AddSelection(event);" /><asp:TextBox ID="txtSelectionID_hidden" runat="server" style="display:none" />
            <asp:ListBox ID="lstSlection" runat="server" /><input type="button" value="Done" onclick="SelectionDone();" /></td></tr>
    </table>
    <asp:HiddenField ID="HiddenField_Client" runat="server" /><asp:HiddenField ID="HiddenField_Group" runat="server" />
    <asp:HiddenField ID="HiddenField_Branch" runat="server" /><asp:HiddenField ID="hiddencount" runat="server" />
    </ContentTemplate></asp:UpdatePanel>
    <asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="UpdatePanel1"><ProgressTemplate>Please wait…</ProgressTemplate></asp:UpdateProgress>
    <asp:Button ID="btnGenerate" runat="server" Text="Generate" OnClick="btnGenerate_Click" />
    </form>
</body>
</html>
