/// <summary>
/// Exercises the STT rate page through the browser helper and checks the database afterwards. Save
/// clears any rate stored on a date, posts the add form, and returns the new row's id, so each test
/// starts from a fresh row. The tests cover the add form's defaults, storing a rate once, the
/// alerts for a duplicate date and for a bad number, editing with a log of the old row, the segment
/// callback, and the charge group lookup.
/// </summary>
public class SttTests
{
    /// <summary>
    /// The delivery sale field is left empty, and it is stored as 0.
    /// </summary>
    static Dictionary<string, string> Rate(string date, string group) => new()
    {
        ["Dateedit"] = date, ["txtdelpurchase"] = "0.1", ["txtdelsale"] = "", ["txtsoff"] = "0.025",
        ["txtGroup"] = "Retail[CG01]", ["txtGroup_hidden"] = group, ["ddlcharge"] = "None",
    };

    static long Save(string date, string group)
    {
        // Parsing with 'DD-MM-YYYY' reads the date in the same day-month-year form the page is
        // sent, so the delete removes the row a save on that date would conflict with.
        Site.Sql("delete from Config_STTRates where STTRates_DateFrom = to_date($1, 'DD-MM-YYYY')", date);
        var site = new Site();
        site.Get("/management/stt.aspx?id=ADD");
        site.Post(Rate(date, group), "btnSave");
        // The id is unboxed as int, so this throws when the save stored no row.
        return (int)Site.Scalar("select STTRates_ID from Config_STTRates where STTRates_DateFrom = to_date($1, 'DD-MM-YYYY') and STTRates_ChargeGroupID = $2", date, group);
    }

    [Fact]
    public void AddFormShowsCompanySegmentDatabaseDateAllAndNo()
    {
        var html = new Site().Get("/management/stt.aspx?id=ADD");
        Assert.Contains("selected=\"selected\">Demo Broking Ltd<", html);
        Assert.Contains("selected=\"selected\">NSE - CM<", html);
        Assert.Contains("value=\"" + ((DateTime)Site.Scalar("select localtimestamp")).ToString("dd-MM-yyyy") + "\" name=\"Dateedit\"", html);
        Assert.Contains("<option value=\"All\" selected=\"selected\">", html);
        Assert.Contains("<option value=\"No\" selected=\"selected\">", html);
    }

    [Fact]
    public void SavingANewRateStoresItOnceAndAlertsOnTheSameDateAgain()
    {
        long id = Save("01-04-2030", "CG01");
        var row = Site.Rows("select STTRates_RateDelBuy, STTRates_RateDelSale, STTRates_RateSqr, STTRates_CompanyID, STTRates_ExchangeSegmentID, STTRates_CreateUser, STTRates_ApplicableFor from Config_STTRates where STTRates_ID = $1", (int)id)[0];
        // The create user is 1 because of the default session, and the segment comes back as the
        // string "1".
        Assert.Equal(new object[] { 0.1m, 0m, 0.025m, "COR0000001", "1", 1, "None" }, row);

        var site = new Site();
        site.Get("/management/stt.aspx?id=ADD");
        // Posting the same date and group a second time gives an alert and stores no second row.
        Assert.Contains("ALERT('')", site.Post(Rate("01-04-2030", "CG01"), "btnSave"));
        Assert.Equal(1L, Site.Scalar("select count(*) from Config_STTRates where STTRates_ChargeGroupID = 'CG01' and STTRates_DateFrom = '2030-04-01'"));

        var bad = Rate("03-04-2030", "CG01");
        // A rate that is not a number gives a "Rate not saved" alert, and the page is not closed.
        bad["txtdelpurchase"] = "0.1x";
        site.Get("/management/stt.aspx?id=ADD");
        var html = site.Post(bad, "btnSave");
        Assert.Contains("alert('Rate not saved: ", html);
        Assert.DoesNotContain("editwin.close()", html);
    }

    [Fact]
    public void EditFormShowsTheRowAndSavingLogsTheOldRowThenUpdates()
    {
        long id = Save("02-04-2030", "CG02");
        // The edit is made as user 2, so the saved row keeps create user 1 and records modify user
        // 2.
        var site = new Site("userid=2");
        var html = site.Get("/management/stt.aspx?id=" + id);
        Assert.Contains("value=\"02-04-2030\" name=\"Dateedit\"", html);
        // The stored 0.1 is shown with four decimals, as 0.1000.
        Assert.Contains("value=\"0.1000\" name=\"txtdelpurchase\"", html);
        Assert.Contains("value=\"Institutional[CG02]\"", html);
        Assert.Contains("value=\"CG02\" name=\"txtGroup_hidden\"", html);
        Assert.Contains("<option value=\"None\" selected=\"selected\">", html);

        site.Post(new() { ["txtdelpurchase"] = "0.2", ["ddlcharge"] = "All" }, "btnSave");
        Assert.Equal(new object[] { 0.2m, "All", 1, 2 }, Site.Rows("select STTRates_RateDelBuy, STTRates_ApplicableFor, STTRates_CreateUser, STTRates_ModifyUser from Config_STTRates where STTRates_ID = $1", (int)id)[0]);
        // The log keeps the values from before the update, with status "U".
        Assert.Equal(new object[] { 0.1m, "None", "U" }, Site.Rows("select STTRates_RateDelBuy, STTRates_ApplicableFor, STTRates_Status from Config_STTRates_Log where STTRates_ID = $1", (int)id)[0]);
    }

    [Fact]
    public void SegmentCallbackAnswersWhetherTheCompanyHasAnExchange()
    {
        var site = new Site();
        site.Get("/management/stt.aspx?id=ADD");
        // The answer repeats the key with Y when the company has an exchange segment and N when it
        // does not.
        Assert.Equal("Segment~Y", site.Callback("__Page", "Segment~COR0000001"));
        Assert.Equal("Segment~N", site.Callback("__Page", "Segment~COR9999999"));
    }

    [Fact]
    public void ChargeGroupPickListsTypeTwoGroupsByNameOrCodeRegardlessOfCase()
    {
        var site = new Site();
        Assert.Equal("Retail[CG01]~CG01\n", site.Get("/management/CallAjax.ashx?key=GroupHrchyCH&q=ret"));
        // The query matches names or codes in any case, so "cg" finds both groups, each returned
        // as a "name[code]~code" line.
        Assert.Equal("Institutional[CG02]~CG02\nRetail[CG01]~CG01\n", site.Get("/management/CallAjax.ashx?key=GroupHrchyCH&q=cg"));
    }
}
