/// <summary>
/// Checks sign-in and page access. The default session opens the add page with its company already
/// selected. A session for user 2 gets "no access" from the upload page, both when it opens the
/// page and when it posts the multipart form. The refused post leaves every product without a BSE
/// code.
/// </summary>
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
        var form = new Site().Get("/management/UpdateBseSymbol.aspx");
        Assert.Contains("OFDSelectFile", form);

        // Posting the upload form without the access row is refused too, and updates nothing.
        Site.Sql("delete from Master_Products; insert into Master_Products (Products_Name, Products_ISIN) values ('Alpha', 'INE000A01011')");
        // The refused session has no form of its own, so it is handed the form that the permitted
        // session read, and Upload posts those fields.
        site.Html = form;
        Assert.Equal("no access", site.Upload("OFDSelectFile", "Security Code,Security Id,Security Name,ISIN No\n500001,ALPHA,Alpha Ltd,INE000A01011\n", new(), "BtnSave"));
        // count over a column skips nulls, so 0 means no product received a scrip code.
        Assert.Equal(0L, Site.Scalar("select count(Products_BseScripCode) from Master_Products"));
    }
}
