/// <summary>
/// Tests the offline batch import page for the depository id IN300001, which is passed to Site as
/// Dp. Line builds one fixed-width record, and File is a header naming IN300001 followed by four
/// records. One of those records is for 99999999, a client registered only under IN300002. Import
/// opens the page, uploads the text and returns the site for further posts. The tests cover the
/// default date, the import counts, the refusal of a repeated batch, parallel imports, refused
/// files and the rejected-record export.
/// </summary>
public class NsdlTests
{
    const string Dp = "usersegid=IN300001";

    /// <summary>
    /// The batch 00000042 is padded to 34 characters, then come the 8-character client, the ISIN, a
    /// 15-digit quantity, 29 spaces and a yyyyMMdd date. Three good lines sum to 30, so each
    /// quantity is stored as 10.
    /// </summary>
    static string Line(string client) => "00000042".PadRight(34) + client + "INE000A01011" + "000000000010000" + new string(' ', 29) + "20301201";

    static readonly string File = "HEADER".PadRight(16) + "IN300001\n" + Line("10000001") + "\n" + Line("10000002") + "\n" + Line("99999999") + "\n" + Line("10000003") + "\n";

    static Site Import(string file)
    {
        var site = new Site(Dp);
        site.Get("/management/frmOfflineBatch_Nsdl.aspx");
        site.Upload("NSDLSelectFile", file, new(), "BtnSave");
        return site;
    }

    static void Clients() => Site.Sql(@"delete from Trans_NsdlOfflineBatch; delete from Master_NsdlClients;
        insert into Master_NsdlClients values ('IN300001', '10000001', 'A'), ('IN300001', '10000002', 'B'), ('IN300001', '10000003', 'C'), ('IN300002', '99999999', 'D')");

    [Fact]
    public void FormOpensWithTheDatabaseDate()
    {
        var html = new Site(Dp).Get("/management/frmOfflineBatch_Nsdl.aspx");
        // The date field's default must be the database's current date in dd-MM-yyyy form.
        Assert.Contains("value=\"" + ((DateTime)Site.Scalar("select localtimestamp")).ToString("dd-MM-yyyy") + "\" name=\"dtexec\"", html);
    }

    [Fact]
    public void ImportStoresGoodLinesCountsTheRejectedAndRefusesTheSameFileAgain()
    {
        Clients();
        var site = Import(File);
        Assert.Contains("alert('Import Successfully')", site.Html);
        Assert.Contains("No. of inserted records: 3", site.Html);
        Assert.Contains("No. of rejected records: 1", site.Html);
        Assert.Contains("No. of total records: 4", site.Html);
        Assert.Contains("name=\"btnExport\"", site.Html);
        // The three stored rows carry batch 42 from the record prefix and the execution date
        // 2030-12-01.
        Assert.Equal(new object[] { 3L, 30m, new DateTime(2030, 12, 1) }, Site.Rows(@"select count(*), sum(ob_Quantity), max(ob_ExecutionDate)::timestamp::timestamp
            from Trans_NsdlOfflineBatch where ob_DpId = 'IN300001' and ob_BatchNo = 42 and ob_ISIN = 'INE000A01011'")[0]);

        // The same batch for the same depository is refused, and the row count stays at 3.
        Assert.Contains("alert('File Already Imported')", Import(File).Html);
        Assert.Equal(3L, Site.Scalar("select count(*) from Trans_NsdlOfflineBatch"));

        // Three users importing at the same moment each import their own file.
        var users = new[] { "00000043", "00000044", "00000045" }.ToDictionary(batch => batch, batch => new Site(Dp));
        foreach (var user in users.Values) user.Get("/management/frmOfflineBatch_Nsdl.aspx");
        // Each user swaps in its own batch number, so the files differ. Three new batches of 3
        // good lines plus the first 3 rows give 12 rows over 4 batch numbers.
        Parallel.ForEach(users, user => user.Value.Upload("NSDLSelectFile", File.Replace("00000042", user.Key), new(), "BtnSave"));
        Assert.Equal(new object[] { 12L, 4L }, Site.Rows("select count(*), count(distinct ob_BatchNo) from Trans_NsdlOfflineBatch")[0]);
    }

    [Fact]
    public void EmptyFileAndAnotherDepositorysFileAreRefused()
    {
        Clients();
        Assert.Contains("alert('Selected File Cannot Be Blank!')", Import(null).Html);
        // Changing only the header's depository id to IN300002 makes the IN300001 user
        // unauthorised for the file.
        Assert.Contains("alert('Sorry,You are not authorized to import this file')", Import(File.Replace("IN300001\n", "IN300002\n")).Html);
        // A header with no records ends in an import failure, and none of the three attempts
        // stores a row.
        Assert.Contains("alert('Import failed: ", Import("HEADER\n").Html);
        Assert.Equal(0L, Site.Scalar("select count(*) from Trans_NsdlOfflineBatch"));
    }

    [Fact]
    public void RejectedRecordsExportAsAnExcelDownload()
    {
        Clients();
        var site = Import(File);
        site.Post(new(), "btnExport");
        Assert.Equal("application/vnd.ms-excel", site.Response.Content.Headers.ContentType.MediaType);
        Assert.Contains(".xls", site.DownloadName);
        // The rejected line is matched from offset 40 on, with its trailing spaces trimmed,
        // between the Rejected Records and End Records markers.
        Assert.Matches("\\[IN300001\\].*Rejected Records.*RejectedLine.*Reason.*" + Line("99999999").TrimEnd().Substring(40) + ".*End Records", site.Html.Replace("\n", ""));
    }
}
