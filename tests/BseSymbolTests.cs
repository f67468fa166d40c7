/// <summary>
/// Checks the scrip-code upload page. Upload reseeds Master_Products with two of the file's ISINs,
/// opens the page and sends File, whose three data rows split into two matches and one unmatched
/// row. The first test reads the alert, the unmatched-row grid and the updated columns. It then
/// checks that both copy folders list the same files as before, and that an upload with no content
/// reports an import failure. The second test sets GS_DEBUGSTATE to '1' and expects exactly one new
/// debug file, which holds the procedure call.
/// </summary>
public class BseSymbolTests
{
    /// <summary>
    /// Only the first two ISINs are seeded as products, so 500001 and 500002 count as the 2 updates
    /// and the 500003 row is the only one left for the grid.
    /// </summary>
    const string File = "Security Code,Security Id,Security Name,ISIN No\n500001,ALPHA,Alpha Ltd,INE000A01011\n500002,BETA,Beta Ltd,INE000B01012\n500003,GAMMA,Gamma Ltd,INE000C01013\n";

    static string Upload()
    {
        Site.Sql("delete from Master_Products; insert into Master_Products (Products_Name, Products_ISIN) values ('Alpha', 'INE000A01011'), ('Beta', 'INE000B01012')");
        var site = new Site();
        site.Get("/management/UpdateBseSymbol.aspx");
        return site.Upload("OFDSelectFile", File, new(), "BtnSave");
    }

    [Fact]
    public void UploadUpdatesKnownProductsListsTheUnmatchedAndDeletesBothCopies()
    {
        Site.Sql("delete from Config_GlobalSettings");
        // Both the site's UploadFiles folder and the temporary CSV folder are read, so a copy left
        // in either one fails the final comparison.
        string[] Copies() => Directory.GetFiles(Path.Combine(Site.Folder, "UploadFiles")).Concat(Directory.GetFiles("/var/tmp/backoffice-csv")).ToArray();
        var before = Copies();
        var html = Upload();
        Assert.Contains("alert('2 product(s) updated with their BSE scrip code.')", html);
        Assert.Contains("HideShowGrid('1')", html);
        Assert.Matches("<td>500003</td><td>GAMMA</td><td>Gamma Ltd</td><td>INE000C01013</td>", html);
        Assert.DoesNotContain("500001</td>", html);
        Assert.Equal(new object[] { "500001", "ALPHA", 1 }, Site.Rows("select Products_BseScripCode, Products_BseSymbol, Products_ModifyUser from Master_Products where Products_Name = 'Alpha'")[0]);
        Assert.Equal("500002", Site.Scalar("select Products_BseScripCode from Master_Products where Products_Name = 'Beta'"));
        Assert.Equal(before, Copies());

        var site = new Site();
        site.Get("/management/UpdateBseSymbol.aspx");
        Assert.Contains("alert('Import failed: ", site.Upload("OFDSelectFile", null, new(), "BtnSave"));
    }

    [Fact]
    public void WithDebugStateOneTheCallIsWrittenToServerDebugging()
    {
        Site.Sql("delete from Config_GlobalSettings; insert into Config_GlobalSettings values ('1', 'GS_DEBUGSTATE', '1')");
        var folder = Path.Combine(Site.Folder, "ExportFiles", "ServerDebugging");
        var before = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        Upload();
        // The setting is cleared before the folder is read, so a failed assertion below cannot
        // leave debug mode on for the other tests.
        Site.Sql("delete from Config_GlobalSettings");
        var written = Directory.GetFiles(folder).Except(before).Single();
        Assert.Matches("Import_BerkeleyTrades[0-9]{14}\\.txt$", written);
        Assert.StartsWith("exec Update_BSE_Scrips @Module='BSE_VAR', @FilePath='/var/tmp/backoffice-csv/", System.IO.File.ReadAllText(written));
    }
}
