public class SiteTests
{
    [Fact]
    public void SignedInPageOpensWithTheSessionsCompany()
    {
        var site = new Site();
        site.Get("/management/stt.aspx?id=ADD");
        Assert.Equal(200, (int)site.Response.StatusCode);
        Assert.Contains("<option value=\"COR0000001\" selected=\"selected\">Demo Broking Ltd</option>", site.Html);
    }

    [Fact]
    public void PageAccessCheckAnswersNoAccessWithoutAnAccessRow()
    {
        var site = new Site("userid=2");
        Assert.Equal("no access", site.Get("/management/UpdateBseSymbol.aspx"));
        Assert.Contains("OFDSelectFile", new Site().Get("/management/UpdateBseSymbol.aspx"));
    }
}
