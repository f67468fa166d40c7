/// <summary>
/// Tests the SBC fee form in add and edit mode. Row inserts a Config_SBC row for company
/// COR0000001, segment 3 and charge group CG01, with rate 0.5 and option rate 0.7, and returns its
/// SBC_ID. TaxAccount adds a second main account SYSTM00003 with the single sub-account ST01. The
/// add tests check the form's defaults, a save that goes through the account and sub-account
/// callbacks, the alert for a repeated date, an empty sub-account and a rate that does not parse.
/// The edit test checks that the old values reach Config_SBC_Log with status U while the row itself
/// is updated.
/// </summary>
public class SbcTests
{
    const string Zz = "usersegid=3";

    /// <summary>
    /// $1 to $5 take the date and the four account codes in that order; the creating user is 1.
    /// </summary>
    static int Row(string date, string mainAccount, string subAccount, string mainAccountST, string subAccountST) => (int)Site.Scalar(@"insert into Config_SBC (
        SBC_CompanyID, SBC_ExchangeSegmentID, SBC_ChargeGroupID, SBC_DateFrom, SBC_Rate, SBC_STApplicable, SBC_ApplicableFor, SBC_GnAcCode, SBC_SbAcCode,
        SBC_GnAcCodeST, SBC_SbAcCodeST, SBC_CreateUser, SBC_RateOPT) values ('COR0000001', '3', 'CG01', $1::date, 0.5, 'Yes', 'All', $2, $3, $4, $5, 1, 0.7)
        returning SBC_ID", date, mainAccount, subAccount, mainAccountST, subAccountST);

    /// <summary>A second main account with sub-accounts, beside SYSTM00002's CL01 and CL02.</summary>
    static void TaxAccount()
    {
        // On conflict do nothing lets this insert run again in later tests, and deleting the
        // sub-accounts first keeps ST01 the only one.
        Site.Sql("insert into Master_MainAccount values ('SYSTM00003', 'Service Tax Payable', 'Custom') on conflict do nothing");
        Site.Sql("delete from Master_SubAccount where SubAccount_MainAcReferenceID = 'SYSTM00003'");
        Site.Sql("insert into Master_SubAccount values ('SYSTM00003', 'ST01', 'Tax One')");
    }

    [Fact]
    public void AddFormShowsCompanySegmentTodayNoAllAndTheZzCells()
    {
        // With segment 3 in both values the form selects the segment-3 option and shows td_fo; a
        // Site built with no arguments shows td_old instead.
        var html = new Site(Zz, "userlastsegment=3").Get("/management/SBCfee.aspx?id=ADD");
        Assert.Contains("selected=\"selected\">Demo Broking Ltd<", html);
        Assert.Contains("selected=\"selected\">MCX - ZZ<", html);
        Assert.Contains("value=\"" + DateTime.Today.ToString("dd-MM-yyyy") + "\" name=\"Dateedit\"", html);
        Assert.Contains("<option value=\"No\" selected=\"selected\">", html);
        Assert.Contains("<option value=\"All\" selected=\"selected\">", html);
        Assert.Contains("id=\"td_fo\"", html);
        Assert.DoesNotContain("id=\"td_old\"", html);

        html = new Site().Get("/management/SBCfee.aspx?id=ADD");
        Assert.DoesNotContain("id=\"td_fo\"", html);
        Assert.Contains("id=\"td_old\"", html);
    }

    [Fact]
    public void SavingANewFeeStoresItOnceAndAlertsOnTheSameDateAgain()
    {
        var fee = new Dictionary<string, string> { ["Dateedit"] = "01-05-2030", ["txtrate"] = "0.3", ["txtrate1"] = "", ["txtGroup"] = "Retail[CG01]", ["txtGroup_hidden"] = "CG01" };
        // Rows for this date are deleted first, so the first save below makes the only one.
        Site.Sql("delete from Config_SBC where SBC_DateFrom = '2030-05-01'");
        var site = new Site(Zz, "userlastsegment=3");
        site.Get("/management/SBCfee.aspx?id=ADD");
        fee["ddlrmainacc"] = "SYSTM00002";
        // The AccRel callback answers Y for SYSTM00002. The sub-account callback's answer is
        // posted back as the list's items, so that CL02 is one of the listed choices.
        Assert.Equal("AccRel~Y", site.Callback("__Page", "AccRel~SYSTM00002", fee));
        fee["ddlrsubacc$Items"] = site.Callback("ddlrsubacc", "SYSTM00002", fee);
        fee["ddlrsubacc"] = "CL02";
        site.Post(fee, "btnSave");
        // The empty txtrate1 is stored as 0, and the unset choices are stored as No and All.
        Assert.Equal(new object[] { "COR0000001", "3", 0.3m, 0m, "No", "All", "SYSTM00002", "CL02", 1 }, Site.Rows(@"select SBC_CompanyID, SBC_ExchangeSegmentID,
            SBC_Rate, SBC_RateOPT, SBC_STApplicable, SBC_ApplicableFor, SBC_GnAcCode, SBC_SbAcCode, SBC_CreateUser from Config_SBC where SBC_DateFrom = '2030-05-01'")[0]);

        site.Get("/management/SBCfee.aspx?id=ADD");
        // A second save for the same date answers with an empty alert and still leaves a single
        // row.
        Assert.Contains("ALERT('')", site.Post(fee, "btnSave"));
        Assert.Equal(1L, Site.Scalar("select count(*) from Config_SBC where SBC_DateFrom = '2030-05-01'"));

        // Sub-accounts listed but none picked: stored without one.
        Site.Sql("delete from Config_SBC where SBC_DateFrom = '2030-05-03'");
        fee["Dateedit"] = "03-05-2030";
        fee["ddlrsubacc"] = "";
        site.Get("/management/SBCfee.aspx?id=ADD");
        site.Post(fee, "btnSave");
        // With the list bound but nothing picked, SBC_SbAcCode is stored as an empty string.
        Assert.Equal("", Site.Scalar("select SBC_SbAcCode from Config_SBC where SBC_DateFrom = '2030-05-03'"));

        fee["Dateedit"] = "04-05-2030";
        // A rate of 0.3x gives the not-saved alert, and the response lacks editwin.close().
        fee["txtrate"] = "0.3x";
        site.Get("/management/SBCfee.aspx?id=ADD");
        var html = site.Post(fee, "btnSave");
        Assert.Contains("alert('SBC fee not saved: ", html);
        Assert.DoesNotContain("editwin.close()", html);
    }

    [Fact]
    public void EditFormShowsTheRowAndSavingLogsTheOldRowThenUpdates()
    {
        TaxAccount();
        int id = Row("2030-05-02", "SYSTM00002", "CL02", "SYSTM00003", "ST01");
        var site = new Site(Zz);
        var html = site.Get("/management/SBCfee.aspx?id=" + id);
        Assert.Contains("value=\"02-05-2030\" name=\"Dateedit\"", html);
        // Both rates are shown with four decimals, so 0.5 appears as 0.5000 and 0.7 as 0.7000.
        Assert.Contains("value=\"0.5000\" name=\"txtrate\"", html);
        Assert.Contains("value=\"0.7000\" name=\"txtrate1\"", html);
        Assert.Contains("value=\"Retail[CG01]\"", html);
        Assert.Contains("id=\"ddlrsubacc\" name=\"ddlrsubacc\"><option value=\"CL01\">Client One</option><option value=\"CL02\" selected=\"selected\">Client Two</option></select>", html);
        Assert.Contains("id=\"ddlunrsubacc\" name=\"ddlunrsubacc\"><option value=\"ST01\" selected=\"selected\">Tax One</option></select>", html);

        // The service tax account moves to SYSTM00002, its sub-account picked from the list its callback loaded.
        var edit = new Dictionary<string, string> { ["txtrate"] = "0.4", ["ddlrsubacc"] = "CL01", ["ddlunracc"] = "SYSTM00002" };
        // Loading SYSTM00002's sub-accounts into ddlunrsubacc lets CL02 be posted as the service
        // tax sub-account.
        edit["ddlunrsubacc$Items"] = site.Callback("ddlunrsubacc", "SYSTM00002", edit);
        edit["ddlunrsubacc"] = "CL02";
        site.Post(edit, "btnSave");
        Assert.Equal(new object[] { 0.4m, "SYSTM00002", "CL01", "SYSTM00002", "CL02", 1 }, Site.Rows(@"select SBC_Rate, SBC_GnAcCode, SBC_SbAcCode, SBC_GnAcCodeST,
            SBC_SbAcCodeST, SBC_ModifyUser from Config_SBC where SBC_ID = $1", id)[0]);
        // The log row keeps the values from before the update: rate 0.5, sub-account CL02, the
        // SYSTM00003 and ST01 pair, and option rate 0.7.
        Assert.Equal(new object[] { 0.5m, "CL02", "SYSTM00003", "ST01", 0.7m, "U" }, Site.Rows(@"select SBC_Rate, SBC_SbAcCode, SBC_GnAcCodeST, SBC_SbAcCodeST,
            SBC_RateOPT, SBC_Status from Config_SBC_Log where SBC_ID = $1", id)[0]);
    }

    [Fact]
    public void CallbacksAnswerForCustomAccountsAndCompanies()
    {
        var site = new Site();
        site.Get("/management/SBCfee.aspx?id=ADD");
        Assert.Equal("AccRel~Y", site.Callback("__Page", "AccRel~SYSTM00002"));
        // A callback's answer repeats its key before '~' and ends with Y or N: Y for SYSTM00002
        // and COR0000001, N for SYSTM00001.
        Assert.Equal("AccUnRel~N", site.Callback("__Page", "AccUnRel~SYSTM00001"));
        Assert.Equal("Segment~Y", site.Callback("__Page", "Segment~COR0000001"));
    }

    [Fact]
    public void SubAccountCallbacksRebindTheListWithTheMainAccountsSubAccounts()
    {
        var site = new Site();
        site.Get("/management/SBCfee.aspx?id=ADD");
        // Each item holds the text, the value and false, in that order. SYSTM00001 has no
        // sub-accounts, so its list is empty.
        string list = "[[\"Client One\",\"CL01\",false],[\"Client Two\",\"CL02\",false]]";
        Assert.Equal(list, site.Callback("ddlrsubacc", "SYSTM00002"));
        Assert.Equal(list, site.Callback("ddlunrsubacc", "SYSTM00002"));
        Assert.Equal("[]", site.Callback("ddlunrsubacc", "SYSTM00001"));
    }
}
