/// <summary>
/// Drives the front-end exports page. Page seeds contacts, branches, exchange links, holdings, a
/// client limit and a position. Export chooses a format and an export number, sends the
/// callback-panel request, checks that it echoes the export as cpIsSpData, then presses btn_show
/// with the same fields. Written asserts the download name, the exact lines, that the saved file
/// under Site.Folder holds the same text, and the Trans_ExportFiles row. The tests cover the
/// client, segment, product, holding, limit, manual-position and client-master exports, the
/// selection callback, and branch-group filtering.
/// </summary>
public class FrontEndExportTests
{
    static Site Page()
    {
        // CL04 has a null fifth column and appears in no expected output. CL02 sits on branch 2,
        // which has no tbl_master_branch row.
        Site.Sql(@"delete from tbl_master_contact; delete from tbl_master_contactDP; delete from tbl_master_branch; delete from tbl_master_contactExchange;
            delete from Trans_DematHolding; delete from Trans_ClientLimit; delete from Trans_Positions; delete from Trans_ExportFiles;
            insert into tbl_master_contact values ('CL01', 'Asha', 'Rao', 1, 'U01', 'AAAPR1111A'), ('CL02', 'Bala', 'Iyer', 2, 'U02', 'BBBPI2222B'),
                ('CL03', 'Chitra', null, 3, 'U03', 'CCCPD3333C'), ('CL04', 'Dev', 'Nair', 1, null, null);
            insert into tbl_master_branch values (1, 'BR1', 'Main'), (3, 'BR3', 'East');
            insert into tbl_master_contactExchange values ('CL01', 'NSE - CM', 'U01'), ('CL01', 'NSE - FO', 'U01'), ('CL02', 'NSE - CM', null);
            insert into Trans_DematHolding values ('CL01', '2030-06-01', 'INE000A01011', 100, 10, 'T1'), ('CL01', '2030-06-01', 'INE000B01012', 50, null, null);
            insert into Trans_ClientLimit values ('CL01', 'NSE - CM', 100000);
            insert into Trans_Positions values ('CL01', '2030-06-01', 'NSE - CM', 'INFY', 10, 4, 1500)");
        var site = new Site();
        site.Get("/management/frontendexports_ODIN.aspx");
        return site;
    }

    /// <summary>
    /// The date 01-06-2030 reappears as 01062030 in every dated file name checked below.
    /// </summary>
    static Dictionary<string, string> Choice(string format, string export) => new() { ["DDLformat"] = format, ["DDLexport"] = export, ["dtdate"] = "01-06-2030" };

    static Site Export(string format, string export, Dictionary<string, string> more = null, string sql = null)
    {
        var site = Page();
        if (sql != null) Site.Sql(sql);
        var fields = Choice(format, export);
        // Extra fields overwrite the defaults from Choice, so a test can replace the client
        // selection while keeping format, export and date.
        foreach (var f in more ?? new()) fields[f.Key] = f.Value;
        // The callback must answer with the export number before btn_show is posted with the same
        // fields.
        Assert.Equal("{\"cpIsSpData\":\"" + export + "\"}", site.Callback("GnrcCallBackPanel", export, fields));
        site.Post(fields, "btn_show");
        return site;
    }

    static void Written(Site site, string file, string type, params string[] lines)
    {
        Assert.Equal(Path.GetFileName(file), site.DownloadName);
        // Blank lines are dropped and carriage returns trimmed, so the expected lines compare the
        // same whatever the line endings.
        Assert.Equal(lines, site.Html.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')));
        Assert.Equal(site.Html, File.ReadAllText(Path.Combine(Site.Folder, file)));
        // The stored path is the file path without '.txt', so ExportFiles/UCI/UCIADD_01062030.txt
        // is recorded as ExportFiles/UCI/UCIADD_01062030. The creating user must be 1.
        Assert.Equal(new object[] { file.Replace(".txt", ""), type, 1 }, Site.Rows("select ExportFiles_Path, ExportFiles_Type, ExportFiles_CreateUser from Trans_ExportFiles")[0]);
    }

    [Fact]
    public void FetchCallbackAnswersTheReportTypeAndKeepsTheDataForTheShowButton()
    {
        var site = Page();
        Assert.Equal("{\"cpIsSpData\":\"2\"}", site.Callback("GnrcCallBackPanel", "2", Choice("ODIN", "2")));
        site.Post(Choice("ODIN", "2"), "btn_show");
        Assert.Equal("UCI_01062030.txt", site.DownloadName);
    }

    [Fact]
    public void InvestorClientExportsWriteTheRowsWithTheirKeys()
    {
        // Exports 0 and 1 write pipe-separated lines and export 2 comma-separated ones. In all
        // three, CL02 is absent and CL03's null last name leaves an empty field.
        Written(Export("ODIN", "0"), "ExportFiles/UCI/UCIADD_01062030.txt", "INVCLNT", "U01|Asha|Rao|AAAPR1111A|BR1", "U03|Chitra||CCCPD3333C|BR3");
        Written(Export("Odinfront", "1"), "ExportFiles/UCI/UCIMOD_01062030.txt", "INVCLNT", "U01|Asha|Rao|AAAPR1111A|BR1", "U03|Chitra||CCCPD3333C|BR3");
        Written(Export("ODIN", "2"), "ExportFiles/UCI/UCI_01062030.txt", "INVCLNT", "U01,Asha,Rao,AAAPR1111A,BR1", "U03,Chitra,,CCCPD3333C,BR3");
        // With CL01's first name cleared, export 10 still lists both of CL01's exchange links
        // under U01.
        Written(Export("ODIN", "10", sql: "update tbl_master_contact set cnt_firstName = null where cnt_internalId = 'CL01'"),
            "ExportFiles/UCI/INVSEG01062030_1.txt", "INVESTORSEGMENT", "U01,NSE - CM,", "U01,NSE - FO,");

        // 'CL09' is quoted the way the selection callback quotes ids, and it matches no contact.
        // Export 0 then answers norecord() and export 10 an alert, and neither records a file.
        var none = new Dictionary<string, string> { ["client"] = "rdbClientSelected", ["HiddenField_Client"] = "'CL09'" };
        Assert.Contains("norecord();", Export("ODIN", "0", none).Html);
        Assert.Contains("alert('No Record Found.')", Export("ODIN", "10", none).Html);
        Assert.Equal(0L, Site.Scalar("select count(*) from Trans_ExportFiles"));
    }

    [Fact]
    public void ManualPositionExportWritesTheCsv()
    {
        var site = Export("ODIN", "11");
        // This name takes the database's current date, not dtdate, and ends in _1 before .csv.
        string name = "MANUAL_POSITION_" + ((DateTime)Site.Scalar("select localtimestamp")).ToString("yyyyMMdd") + "_1.csv";
        Assert.Equal(name, site.DownloadName);
        // NetQty is BuyQty minus SellQty: 10 - 4 = 6. The price 1500 is written with two decimals.
        Assert.Equal("ClientCode,Exchange,Symbol,BuyQty,SellQty,NetQty,Price\nU01,NSE - CM,INFY,10,4,6,1500.00\n", site.Html.Replace("\r", ""));
        Assert.Equal(new object[] { "MANUAL_POSITION", 1, "ExportFiles/POSITION/" + name }, Site.Rows("select ExportFiles_Type, ExportFiles_BatchNumber, ExportFiles_Path from Trans_ExportFiles")[0]);
    }

    [Fact]
    public void ExportByBranchGroupTakesThePickedBranchGroupAndGroupTypesComeFromTheGroupMaster()
    {
        Site.Sql("delete from tbl_master_groupmaster; insert into tbl_master_groupmaster values (4, 'Traders', 'Sector')");
        var site = Page();
        // The group-type list holds only the placeholder and Sector, because
        // tbl_master_groupmaster was cut down to that one row before the page was opened.
        Assert.Matches("<option value=\"0\">Select GroupType</option>\\s*<option value=\"Sector\">Sector</option>\\s*</select>", site.Html);

        var fields = Choice("ODIN", "0");
        fields["ddlGroup"] = "2";
        fields["branch"] = "selected";
        // The callback answer after '~' is '3', so only branch 3, and with it CL03, is exported.
        fields["HiddenField_BranchGroup"] = site.Callback("__Page", "BranchGroup~3;East").Split('~')[1];
        site.Callback("GnrcCallBackPanel", "0", fields);
        site.Post(fields, "btn_show");
        Written(site, "ExportFiles/UCI/UCIADD_01062030.txt", "INVCLNT", "U03|Chitra||CCCPD3333C|BR3");
    }

    [Fact]
    public void HoldingSegmentAndProductExportsWriteTheirFiles()
    {
        // Holding quantities carry three decimals, and the null fifth value leaves the last field
        // empty. Export 5 keeps only the row marked T1.
        Written(Export("ODIN", "4"), "ExportFiles/HOLDING/HOLDCOLL_01062030.txt", "HOLDINGCOLLATERAL", "U01|INE000A01011|100.000|10.000", "U01|INE000B01012|50.000|");
        Written(Export("ODIN", "5"), "ExportFiles/HOLDING/T1HOLD_01062030.txt", "T1HOLDING", "U01|INE000A01011|100.000|10.000");
        // The segment export lists each exchange link with Y. The product export gives CNC for NSE
        // - CM and NRML for NSE - FO.
        Written(Export("ODIN", "8"), "ExportFiles/UCI/CLSEG_01062030.txt", "CLIENTSEGMENT", "U01,NSE - CM,Y", "U01,NSE - FO,Y", "U02,NSE - CM,Y");
        Written(Export("ODIN", "9"), "ExportFiles/UCI/CLPROD_01062030.txt", "CLIENTPRODUCT", "U01,NSE - CM,CNC", "U01,NSE - FO,NRML", "U02,NSE - CM,CNC");
    }

    [Fact]
    public void TawPositionLimitsAndNeatClientMaster()
    {
        var site = Page();
        // The null limit inserted for CL03 shows up as an empty third field in the limits file.
        Site.Sql("insert into Trans_ClientLimit values ('CL03', 'NSE - CM', null)");
        var taw = Choice("TAW", "0");
        // This export is posted without the callback step, and HiddenField_WhichTAWType chooses
        // its file.
        taw["HiddenField_WhichTAWType"] = "TAW_POS";
        site.Post(taw, "btn_show");
        Written(site, "ExportFiles/EXPOSURE/RMSLIMIT_01062030.txt", "EXPOSURE", "U01|NSE - CM|100000.00", "U03|NSE - CM|");

        // Unlike the pipe and comma client exports above, the client-master file keeps CL02 and
        // leaves its branch code empty.
        Written(Export("NEAT", "0"), "ExportFiles/UCI/CLIENTMASTER_01062030.txt", "CLIENTMASTER",
            "U01,Asha,Rao,AAAPR1111A,BR1", "U02,Bala,Iyer,BBBPI2222B,", "U03,Chitra,,CCCPD3333C,BR3");
    }

    [Fact]
    public void SelectionCallbackQuotesClientsAndListsTheOthers()
    {
        var site = Page();
        Assert.Equal("Clients~'CL01','CL02'", site.Callback("__Page", "Clients~CL01-X;N,CL02;M"));
        // Segment ids come back unquoted, like group ids.
        Assert.Equal("Segment~1,2", site.Callback("__Page", "Segment~1;NSE - CM,2;NSE - FO"));
    }
}
