<%@ Page Language="C#" %>
<%-- Stand-in for the sign-in service: sets the session values that the pages read, then goes back
     to the page that sent the user here (ReturnUrl). --%>
<script runat="server">
    static readonly string[] Keys = { "userid", "usersegid", "LastCompany", "userlastsegment", "ExchangeSegmentID", "LastFinYear", "userbranchHierarchy" };
    static readonly string[] Defaults = { "1", "1", "COR0000001", "1", "1", "2026-2027", "1,2" };

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack) return;
        for (int i = 0; i < Keys.Length; i++) Session[Keys[i]] = Request.Form[Keys[i]];
        string back = Request.QueryString["ReturnUrl"];
        Response.Redirect(string.IsNullOrEmpty(back) || !back.StartsWith("/") ? "~/stubs/login.aspx?signed=1" : back);
    }
</script>
<html>
<head><title>Sign in (stand-in)</title></head>
<body>
<form id="form1" runat="server">
    <% if (Request.QueryString["signed"] != null) { %><p>Signed in as user <%= Session["userid"] %>.</p><% } %>
    <table>
    <% for (int i = 0; i < Keys.Length; i++) { %>
        <tr><td><%= Keys[i] %></td><td><input name="<%= Keys[i] %>" value="<%= Server.HtmlEncode(Convert.ToString(Session[Keys[i]] ?? Defaults[i])) %>" /></td></tr>
    <% } %>
    </table>
    <input type="submit" name="signin" value="Sign in" />
    <p>Pages: <a href="../management/stt.aspx?id=ADD">STT rates</a> · <a href="../management/SBCfee.aspx?id=ADD">SBC fee</a> ·
    <a href="../management/UpdateBseSymbol.aspx">BSE symbols</a> · <a href="../management/frmOfflineBatch_Nsdl.aspx">NSDL offline batch</a> ·
    <a href="../management/SPICERegistration.aspx">Demat batch</a> · <a href="../management/frontendexports_ODIN.aspx">Front-end exports</a></p>
</form>
</body>
</html>
