<%@ Page Language="C#" AutoEventWireup="true" Inherits="management_frmOfflineBatch_Nsdl" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<html>
<head runat="server">
    <title>NSDL Offline Batch Import</title>
    <script type="text/javascript" src="common.js"></script>
    <script type="text/javascript">
        function height() { if (parent != window && window.frameElement) window.frameElement.style.height = document.body.scrollHeight + 'px'; }
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <table>
        <tr><td>Offline batch file</td><td><asp:FileUpload ID="NSDLSelectFile" runat="server" /></td></tr>
        <tr><td>Execution date</td><td><dxe:ASPxDateEdit ID="dtexec" runat="server" EditFormatString="dd-MM-yyyy" /></td></tr>
    </table>
    <asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" />
    <p><asp:Label ID="lblTotal" runat="server" /><br /><asp:Label ID="lblInserted" runat="server" /><br /><asp:Label ID="lblRejected" runat="server" /></p>
    <table id="tabRejectExp" runat="server">
        <tr><td><asp:Button ID="btnExport" runat="server" Text="Export rejected records" OnClick="btnExport_Click" /></td></tr>
    </table>
    </form>
</body>
</html>
