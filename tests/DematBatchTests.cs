/// <summary>
/// Exercises the demat batch page. Page seeds four clients with DP rows, a staff contact without
/// one, and four groups of which type Nobody has no members. Generated checks the download type and
/// the single Trans_ExportFiles row, then splits the body into lines so that each test compares the
/// exact CSV rows. The tests cover the group-type list, the selection callback, generation for all
/// clients and for a chosen group type, group or client, and the no-match case that writes no file.
/// </summary>
public class DematBatchTests
{
    static Site Page()
    {
        // Every table the page reads is emptied first, so Trans_ExportFiles starts empty and the
        // batch number checked in Generated is 1. EM01 has no DP row and appears in no expected
        // output.
        Site.Sql(@"delete from tbl_master_contact; delete from tbl_master_contactDP; delete from tbl_master_groupmaster; delete from tbl_trans_group; delete from Trans_ExportFiles;
            insert into tbl_master_contact (cnt_internalId, cnt_firstName, cnt_lastName, cnt_branchid, cnt_pan) values
                ('CL01', 'Asha', 'Rao', 1, 'AAAPR1111A'), ('CL02', 'Bala', null, 2, 'BBBPI2222B'), ('CL03', 'Chitra', 'Das', 3, 'CCCPD3333C'), ('CL04', 'Dev', 'Nair', 2, null), ('EM01', 'Staff', 'One', 1, null);
            insert into tbl_master_contactDP values ('CL01', 'IN300001', '10000001', 'Y'), ('CL02', 'IN300001', '10000002', 'N'), ('CL03', 'IN300001', '10000003', 'N'), ('CL04', 'IN300001', '10000004', 'N');
            insert into tbl_master_groupmaster values (3, 'Rao family', 'Family'), (5, 'Iyer family', 'Family'), (7, 'Desk', 'Dealer'), (9, 'Empty', 'Nobody');
            insert into tbl_trans_group values ('CL01', 3), ('CL02', 5), ('CL03', 7)");
        var site = new Site();
        site.Get("/management/SPICERegistration.aspx");
        return site;
    }

    static string[] Generated(Site site)
    {
        Assert.Equal("application/octet-stream", site.Response.Content.Headers.ContentType.MediaType);
        var row = Site.Rows("select ExportFiles_Name, ExportFiles_BatchNumber, ExportFiles_Path, ExportFiles_Type from Trans_ExportFiles")[0];
        // The row must be batch 1, with a path made of ExportFiles/DematBatch/ plus the file name
        // and with type Demat Batch; row[0] is the name, so Skip(1) compares the other three
        // columns.
        Assert.Equal(new object[] { 1, "ExportFiles/DematBatch/" + row[0], "Demat Batch" }, row.Skip(1));
        Assert.Equal((string)row[0], site.DownloadName);
        // The downloaded body and the file saved under Site.Folder must be the same text.
        Assert.Equal(site.Html, File.ReadAllText(Path.Combine(Site.Folder, (string)row[2])));
        // Blank lines are dropped and trailing carriage returns trimmed, so CRLF and LF endings
        // compare alike.
        return site.Html.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
    }

    [Fact]
    public void GroupModeListsTheDistinctGroupTypes()
    {
        var site = Page();
        site.Post(new() { ["ddlGroup"] = "1" }, "btnhide");
        Assert.Contains("<option value=\"0\">Select GroupType</option>", site.Html);
        foreach (var type in new[] { "Dealer", "Family", "Nobody" })
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(site.Html, "<option value=\"" + type + "\">" + type + "</option>"));
    }

    [Fact]
    public void SelectionCallbackQuotesClientsAndListsGroups()
    {
        var site = Page();
        // Only the part before '-' and ';' is kept as the client id, and it is then quoted:
        // 'CL01-X;N' becomes 'CL01'. Group ids come back unquoted.
        Assert.Equal("Clients~'CL01','CL02'", site.Callback("__Page", "Clients~CL01-X;N,CL02;M"));
        Assert.Equal("Group~3,5", site.Callback("__Page", "Group~3;A,5;B"));
    }

    [Fact]
    public void GeneratesTheFileForAllClientsOfTheUsersBranches()
    {
        var site = Page();
        site.Post(new(), "btnGenerate");
        // CL03, the only client on branch 3, is absent. CL02's null last name and CL04's null PAN
        // become empty fields rather than dropping the row.
        Assert.Equal(new[] { "CL01,IN300001,10000001,Asha,Rao,AAAPR1111A", "CL02,IN300001,10000002,Bala,,BBBPI2222B", "CL04,IN300001,10000004,Dev,Nair," }, Generated(site));
    }

    [Fact]
    public void GeneratesOnlyForTheChosenGroupTypeGroupsOrClients()
    {
        var site = Page();
        site.Post(new() { ["ddlGroup"] = "1" }, "btnhide");
        // Dealer is the type of group 7, whose only member is CL03.
        site.Post(new() { ["ddlgrouptype"] = "Dealer" }, "btnGenerate");
        Assert.Equal(new[] { "CL03,IN300001,10000003,Chitra,Das,CCCPD3333C" }, Generated(site));

        site = Page();
        string groups = site.Callback("__Page", "Group~5;Iyer family").Split('~')[1];
        // The hidden field takes the callback's answer after '~', here '5', so group 5 and its
        // member CL02 are chosen.
        site.Post(new() { ["ddlGroup"] = "1", ["grouptype"] = "rdddlgrouptypeSelected", ["HiddenField_Group"] = groups }, "btnGenerate");
        Assert.Equal(new[] { "CL02,IN300001,10000002,Bala,,BBBPI2222B" }, Generated(site));

        site = Page();
        string clients = site.Callback("__Page", "Clients~CL03;Chitra").Split('~')[1];
        // The client answer is the quoted id 'CL03', which limits the file to that one client.
        site.Post(new() { ["client"] = "rdbClientSelected", ["HiddenField_Client"] = clients }, "btnGenerate");
        Assert.Equal(new[] { "CL03,IN300001,10000003,Chitra,Das,CCCPD3333C" }, Generated(site));
    }

    [Fact]
    public void NoMatchingClientAnswersNoRecordAndWritesNoFile()
    {
        var site = Page();
        site.Post(new() { ["ddlGroup"] = "1" }, "btnhide");
        // Nobody is the type of group 9, which has no members in tbl_trans_group.
        site.Post(new() { ["ddlgrouptype"] = "Nobody" }, "btnGenerate");
        Assert.Contains("NORECORD(1);", site.Html);
        Assert.Equal(0L, Site.Scalar("select count(*) from Trans_ExportFiles"));
    }
}
