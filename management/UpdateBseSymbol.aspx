<%@ Page Language="C#" AutoEventWireup="true" Inherits="management_UpdateBseSymbol" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<html>
<head runat="server">
    <title>Update BSE Symbols</title>
    <script type="text/javascript" src="common.js"></script>
    <script type="text/javascript">
        function PageLoad() { HideShowGrid('0'); }
        function HideShowGrid(show) { var grid = document.getElementById('missing'); if (grid) grid.style.display = show == '1' ? '' : 'none'; }
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <asp:Panel ID="Panelmain" runat="server">
        BSE scrip file: <asp:FileUpload ID="OFDSelectFile" runat="server" />
        <asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" />
    </asp:Panel>
    <div id="missing">
        Scrips that match no product:
        <dxwgv:ASPxGridView ID="GvMissingProducts" runat="server" />
    </div>
    </form>
</body>
</html>
