/*
 * Serves a popup page for adding or editing one rate record in the Config_STTRates table for the
 * company and segment held in session. On the first request, ShowForm reads the query string. For
 * an id it loads the row into the controls and stores the id in Session["KeyVal"]; for "ADD" it
 * fills defaults and sets Session["KeyVal"] to 0. btnSave_Click reads Session["KeyVal"] again.
 * When it is nonzero it copies the current row into Config_STTRates_Log with status 'U' and then
 * updates it; when it is zero it rejects a repeated start date and otherwise calls the
 * SttRateInsert stored procedure. A client callback answers "Segment~" requests with Y or N,
 * depending on whether the company has exchange rows.
 */
using System;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web.ASPxGridView;
using System.Data.SqlClient;
using DevExpress.Web.ASPxEditors;

public partial class management_stt : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// Shared result table, filled by the insert path's start-date check and by the callback
    /// handler; each use overwrites the previous contents.
    /// </summary>
    DataTable DT = new DataTable();
    /// <summary>
    /// Built from the DBConnectionDefault app setting; the insert path opens its own SqlConnection
    /// from the same setting.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"]);
    /// <summary>
    /// Used here only to get the display format for the date editor.
    /// </summary>
    Converter oconverter = new Converter();
    /// <summary>
    /// Set by RaiseCallbackEvent and returned by GetCallbackResult, which ASP.NET calls in that
    /// order within one callback request; an argument without the "Segment" prefix leaves it null.
    /// </summary>
    string data;

    #region Parameter Declaration

    // Variables to store System Generated Data Internally
    String createdate, modifydate, createuser, lastmodifyuser;
    /// <summary>
    /// A new page instance is created for each request, so this is 0 on every postback; only
    /// ShowForm sets it, and the save path relies on Session["KeyVal"] instead.
    /// </summary>
    int ID = 0;
    /// <summary>
    /// Holds the charge group lookup, whose first cell is shown in txtGroup as the name followed by
    /// the code in square brackets.
    /// </summary>
    string[,] chargeGroup;
    /// <summary>
    /// The three account codes become "0" when their dropdown text is "0" or empty; otherwise they
    /// take the selected item's value.
    /// </summary>
    string rmainacc;
    string unracc;
    string proacc;
    string segment;
    string auction;
    string group;
    /// <summary>
    /// Rate values for the update path; a blank text box becomes 0, and any other text goes through
    /// Convert.ToDecimal under the current culture.
    /// </summary>
    decimal delpurchase;
    /// <summary>
    /// ETF variants of the delivery buy, delivery sale and square-off rates, read from their own
    /// text boxes.
    /// </summary>
    decimal delpurchaseETF;
    decimal delsale;
    decimal delsaleETF;
    decimal soff;
    decimal soffETF;
    decimal fpurchase;
    decimal fsale;
    decimal opurchase;
    decimal tosale;
    decimal fsrate;
    decimal fexpiry;
    #endregion
    protected void Page_Load(object sender, EventArgs e)
    {
        // Only the browser acts on the SignOff script; the server code below still runs in this
        // request.
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }
        // Set on every request, postbacks included, because it sits outside the IsPostBack check.
        Dateedit.EditFormatString = oconverter.GetDateFormat("Date");

        // Controls are filled only on the first request, so database values do not overwrite what
        // the user typed before posting back.
        if (!IsPostBack)
        {
            ShowForm();
            // Save takes the group code from txtGroup_hidden, not from this box's text.
            txtGroup.Attributes.Add("onkeyup", "CallAjax(this,'GroupHrchyCH',event)");
        }
        // Builds a client function CallServer(arg, context) that posts a callback to this page;
        // the server reply goes to the client function ReceiveServerData. It is registered on
        // every request, so callbacks still work after a postback.
        String cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        String callbackScript = "function CallServer(arg, context){ " + cbReference + ";}";
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
        // The click first runs the client textValidation function; if it returns false, the
        // postback is cancelled.
        btnSave.Attributes.Add("Onclick", "Javascript:return textValidation();");
    }


    #region All Local Function Declarations

    /// <summary>
    /// Fills the form on the first request, either from an existing row or with defaults for a new
    /// one. It also decides, through Session["KeyVal"], whether a later save updates or inserts. It
    /// registers client scripts that show or hide parts of the form to match the segment and the
    /// applicable-for choice.
    /// </summary>
    void ShowForm()
    {

        // Any value other than "ADD" takes this branch, including a missing id; in that case ID
        // stays 0 and Session["KeyVal"] keeps whatever it already held.
        if (Request.QueryString["id"] != "ADD")
        {
            if (Request.QueryString["id"] != null)
            {
                // int.Parse throws a FormatException on a non-numeric id. The stored key later
                // tells btnSave_Click to run its update branch.
                ID = int.Parse(Request.QueryString["id"]);
                System.Web.HttpContext.Current.Session["KeyVal"] = ID;
            }
            // The start date cannot be changed for an existing record.
            this.Dateedit.Enabled = false;
            string[,] strQuery;
            // Asks for 31 columns, and the row's cells at indexes 0 to 30 follow the order of this
            // column list. Every strQuery[0, n] assignment below depends on that order, so a
            // column added or moved here shifts all later indexes.
            if (ID != 0)
                strQuery = oDBEngine.GetFieldValue("Config_STTRates", "STTRates_CompanyID," +
                    "STTRates_ExchangeSegmentID,STTRates_DateFrom,STTRates_RateDelBuy,STTRates_RateDelSale,STTRates_RateSqr," +
                    "STTRates_OnAuction,STTRates_RateFutBuy,STTRates_RateFutSale,STTRates_RateFutExp,STTRates_OptBasis," +
                    "STTRates_RateOptBuy,STTRates_RateOptSale,STTRates_FSBasis,STTRates_RateFS,STTRates_ApplicableFor," +
                    "STTRates_GnAcCodeControl,STTRates_GnAcCodeUnrealised,STTRates_GnAcCodePro,STTRates_ChargeGroupID," +
                    "STTRates_RateDelBuyETF,STTRates_RateDelSaleETF,STTRates_RateSqrETF,STTRates_RateFutBuyIX," +
                    "STTRates_RateFutSaleIX,STTRates_RateFutExpIX,STTRates_OptBasisIX,STTRates_RateOptBuyIX," +
                    "STTRates_RateOptSaleIX,STTRates_FSBasisIX,STTRates_RateFSIX", " STTRates_ID=" + ID + "", 31);
            else
                strQuery = oDBEngine.GetFieldValue("Config_STTRates", "STTRates_CompanyID," +
                    "STTRates_ExchangeSegmentID,STTRates_DateFrom,STTRates_RateDelBuy,STTRates_RateDelSale,STTRates_RateSqr," +
                    "STTRates_OnAuction,STTRates_RateFutBuy,STTRates_RateFutSale,STTRates_RateFutExp,STTRates_OptBasis," +
                    "STTRates_RateOptBuy,STTRates_RateOptSale,STTRates_FSBasis,STTRates_RateFS,STTRates_ApplicableFor," +
                    "STTRates_GnAcCodeControl,STTRates_GnAcCodeUnrealised,STTRates_GnAcCodePro,STTRates_ChargeGroupID," +
                    "STTRates_RateDelBuyETF,STTRates_RateDelSaleETF,STTRates_RateSqrETF,STTRates_RateFutBuyIX," +
                    "STTRates_RateFutSaleIX,STTRates_RateFutExpIX,STTRates_OptBasisIX,STTRates_RateOptBuyIX," +
                    "STTRates_RateOptSaleIX,STTRates_FSBasisIX,STTRates_RateFSIX", " STTRates_ID=" + ID + "", 31);



            // Throws if Session["LastCompany"] is missing.
            ddlcmpname.Value = Session["LastCompany"].ToString();
            // Looks up the segment name for the session's last segment id; a result of "n" leaves
            // the segment box as it was.
            string[,] Segment = oDBEngine.GetFieldValue("tbl_master_segment", "seg_name", " seg_id='" + System.Web.HttpContext.Current.Session["userlastsegment"].ToString() + "'", 1);
            if (Segment[0, 0] != "n")
            {
                ddlsegment.Text = Segment[0, 0];
            }
            // Index 1 is STTRates_ExchangeSegmentID; any value other than "0" runs the client
            // display() function.
            string flagvalue = strQuery[0, 1];
            if (flagvalue != "0")
            {
                Page.ClientScript.RegisterStartupScript(typeof(Page), "script", "<script>display();</script>");
            }
            // Company and segment stay fixed on the client while the record is edited.
            ddlcmpname.ClientEnabled = false;
            ddlsegment.ClientEnabled = false;

            // The name test is a substring match: a segment name such as "ABC-COMM" gets
            // displayfo(), and a name with none of FO, COMM or CD gets displaynotfo(). Both use
            // the key "script3", so only one of them is registered.
            if ((ddlsegment.Text.Contains("FO")) || (ddlsegment.Text.Contains("COMM")) || (ddlsegment.Text.Contains("CD")))
            {
                Page.ClientScript.RegisterStartupScript(typeof(Page), "script3", "<script>displayfo();</script>");
            }
            else
            {
                Page.ClientScript.RegisterStartupScript(typeof(Page), "script3", "<script>displaynotfo();</script>");
            }

            // An empty date cell clears the editor; otherwise Convert.ToDateTime parses the text
            // under the current culture.
            if (strQuery[0, 2] != "")
            {
                Dateedit.Value = System.Convert.ToDateTime(strQuery[0, 2]);
            }
            else
            {
                Dateedit.Value = null;
            }
            // Indexes 3 to 18 fill the delivery, square-off, auction, futures, options,
            // final-settlement, applicable-for and account controls in the column list's order.
            txtdelpurchase.Text = strQuery[0, 3];
            txtdelsale.Text = strQuery[0, 4];
            txtsoff.Text = strQuery[0, 5];
            ddlauction.Value = strQuery[0, 6];
            txtfpurchase.Text = strQuery[0, 7];
            txtfsale.Text = strQuery[0, 8];
            txtfexpiry.Text = strQuery[0, 9];
            ddlbasis.SelectedValue = strQuery[0, 10];
            txtopurchase.Text = strQuery[0, 11];
            txtosale.Text = strQuery[0, 12];
            ddlfinalbasis.SelectedValue = strQuery[0, 13];
            txtfsrate.Text = strQuery[0, 14];
            ddlcharge.Value = strQuery[0, 15];
            // Same script key "js" in both branches: the "None" choice hides the account fields on
            // the client, and any other choice shows them.
            if (ddlcharge.Text == "None")
            {
                Page.ClientScript.RegisterStartupScript(typeof(Page), "js", "<script>displaynotaccount();</script>");
            }
            else
            {
                Page.ClientScript.RegisterStartupScript(typeof(Page), "js", "<script>displayaccount();</script>");
            }
            // The account dropdowns are set by text, so the stored codes must match item text for
            // them to be selected.
            ddlrmainacc.Text = strQuery[0, 16];
            ddlunracc.Text = strQuery[0, 17];
            ddlproacc.Text = strQuery[0, 18];
            // Index 19 is the charge group id. When it is blank the group box is cleared.
            // Otherwise the box shows the name looked up for type '2' and that code, while the
            // hidden box keeps the raw code that the save path reads.
            if (strQuery[0, 19].Trim() == "")
            {
                txtGroup.Text = "";
            }
            else
            {


                chargeGroup = oDBEngine.GetFieldValue("Master_ChargeGroup", "(isnull(ChargeGroup_Name,''))+'[' + ChargeGroup_Code+']'as d",
                          "ChargeGroup_Type='2'and ChargeGroup_Code='" + strQuery[0, 19] + "'", 1);


                    txtGroup.Text = chargeGroup[0, 0];
                    txtGroup_hidden.Text = strQuery[0, 19];
                }


            // Indexes 20 to 30 hold the ETF rates and the IX variants of the futures, options and
            // final-settlement settings; the two basis values at 26 and 29 are set through Text
            // rather than SelectedValue.
            txtdelpurchaseETF.Text = strQuery[0, 20];
            txtdelsaleETF.Text = strQuery[0, 21];
            txtsoffETF.Text = strQuery[0, 22];
            txtfpurchase_othr.Text = strQuery[0, 23];
            txtfsale_othr.Text = strQuery[0, 24];
            txtfexpiry_othr.Text = strQuery[0, 25];
            ddlbasis_othr.Text = strQuery[0, 26];
            txtopurchase_othr.Text = strQuery[0, 27];
            txtosale_othr.Text = strQuery[0, 28];
            ddlfinalbasis_othr.Text = strQuery[0, 29];
            txtfsrate_othr.Text = strQuery[0, 30];
                
                

               

            }
            else
            {
                 // New-record branch: company and segment defaults are filled and locked the same
                 // way as when editing.
                 ddlcmpname.Value = Session["LastCompany"].ToString();
                string[,] Segment = oDBEngine.GetFieldValue("tbl_master_segment", "seg_name", " seg_id='" + System.Web.HttpContext.Current.Session["userlastsegment"].ToString() + "'", 1);
            if (Segment[0, 0] != "n")
            {
                ddlsegment.Text = Segment[0, 0];
            }

                ddlcmpname.ClientEnabled = false;
                ddlsegment.ClientEnabled = false;

            // Each account list gets a placeholder item at index 0, above the loaded accounts.
            ddlunracc.Items.Insert(0, new ListEditItem("--Select --"));
            ddlunracc.Value = "--Select Account--";

            ddlrmainacc.Items.Insert(0, new ListEditItem("--Select --"));
            ddlrmainacc.Value = "--Select Account--";

            ddlproacc.Items.Insert(0, new ListEditItem("--Select--"));
            ddlproacc.Value = "--Select Account--";

            // A new record starts at the database's current date, and a KeyVal of 0 sends the next
            // save to the insert branch.
            Dateedit.Value = oDBEngine.GetDate();
            System.Web.HttpContext.Current.Session["KeyVal"] = 0;
            // A new record defaults to applicable-for "All" and auction "No".
            ddlcharge.Value = "All";
            ddlauction.Value = "No";

        }
        // Runs in both branches with the segment name embedded between single quotes in the script
        // call.
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript", "<script language='javascript'>OnSegmentChanged('" + ddlsegment.Text + "');</script>");
    }

    #endregion


    /// <summary>
    /// Saves the form. When Session["KeyVal"] is nonzero it logs the old row and then updates it
    /// with an SQL SET clause built from the controls. When it is zero it checks for an existing
    /// row with the same start date and, if none exists, inserts through the SttRateInsert stored
    /// procedure. The popup closes only when neither path returned early.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {

        Convert.ToInt32(System.Web.HttpContext.Current.Session["userid"].ToString());
        // The create user is passed only to the insert procedure; the update path never writes it.
        this.createuser = System.Web.HttpContext.Current.Session["userid"].ToString();
        // A nonzero key means edit mode, so the modify user and date are filled. On insert both
        // are empty strings, and the procedure receives the empty modify user.
        if (int.Parse(System.Web.HttpContext.Current.Session["KeyVal"].ToString()) != 0)
        {
            lastmodifyuser = System.Web.HttpContext.Current.Session["userid"].ToString();
        }
        else
        {
            this.lastmodifyuser = "";
        }

        if (int.Parse(System.Web.HttpContext.Current.Session["KeyVal"].ToString()) != 0)
        {
            modifydate = oDBEngine.GetDate().ToString();
        }
        else
        {
            modifydate = "";
        }

        // The update branch has no try/catch, so a parse or lookup failure here is not turned into
        // the alert used by the insert branch.
        if (int.Parse(System.Web.HttpContext.Current.Session["KeyVal"].ToString()) != 0)
        {
            #region  Update

            #region Declaration

            // With no auction selected, the stored value is a single space.
            if (ddlauction.SelectedItem == null)
            {
                auction = " ";
            }
            else
            {
                auction = ddlauction.SelectedItem.Value.ToString();
            }


            // Empty text and "0" both map to "0"; any other text uses the selected item's value.
            if (ddlrmainacc.Text == "0")
            {
                rmainacc = "0";
            }
            else if (ddlrmainacc.Text == "")
            {
                rmainacc = "0";
            }
            else
            {
                rmainacc = ddlrmainacc.SelectedItem.Value.ToString();
            }
            if (ddlunracc.Text == "0")
            {
                unracc = "0";
            }
            else if (ddlunracc.Text == "")
            {
                unracc = "0";
            }
            else
            {
                unracc = ddlunracc.SelectedItem.Value.ToString();
            }
            // Segment comes from the control's Value, not from the session used by the insert
            // path's date check.
            segment = ddlsegment.Value.ToString();


            if (ddlproacc.Text == "0")
            {
                proacc = "0";
            }
            else if (ddlproacc.Text == "")
            {
                proacc = "0";
            }
            else
            {
                proacc = ddlproacc.SelectedItem.Value.ToString();
            }
            // Each rate follows the same rule: empty text gives 0, and other text is parsed under
            // the current culture, so text such as "abc" throws a FormatException.
            if (txtdelpurchase.Text == "")
            {
                delpurchase = 0;
            }
            else
            {
                delpurchase = Convert.ToDecimal(txtdelpurchase.Text);
            }
            if (txtdelsale.Text == "")
            {
                delsale = 0;
            }
            else
            {
                delsale = Convert.ToDecimal(txtdelsale.Text);
            }
            if (txtsoff.Text == "")
            {
                soff = 0;
            }
            else
            {
                soff = Convert.ToDecimal(txtsoff.Text);
            }
            if (txtdelpurchaseETF.Text == "")
            {
                delpurchaseETF = 0;
            }
            else
            {
                delpurchaseETF = Convert.ToDecimal(txtdelpurchaseETF.Text);
            }
            if (txtdelsaleETF.Text == "")
            {
                delsaleETF = 0;
            }
            else
            {
                delsaleETF = Convert.ToDecimal(txtdelsaleETF.Text);
            }
            if (txtsoffETF.Text == "")
            {
                soffETF = 0;
            }
            else
            {
                soffETF = Convert.ToDecimal(txtsoffETF.Text);
            }

            if (txtfpurchase.Text == "")
            {
                fpurchase = 0;
            }
            else
            {
                fpurchase = Convert.ToDecimal(txtfpurchase.Text);
            }
            if (txtfsale.Text == "")
            {
                fsale = 0;
            }
            else
            {
                fsale = Convert.ToDecimal(txtfsale.Text);
            }
            if (txtopurchase.Text == "")
            {
                opurchase = 0;
            }
            else
            {
                opurchase = Convert.ToDecimal(txtopurchase.Text);
            }
            if (txtfsrate.Text == "")
            {
                fsrate = 0;
            }
            else
            {
                fsrate = Convert.ToDecimal(txtfsrate.Text);
            }
            if (txtfexpiry.Text == "")
            {
                fexpiry = 0;
            }
            else
            {
                fexpiry = Convert.ToDecimal(txtfexpiry.Text);
            }
            if (txtosale.Text == "")
            {
                tosale = 0;
            }
            else
            {
                tosale = Convert.ToDecimal(txtosale.Text);
            }
            // An empty display box clears the group even when the hidden box still holds a code;
            // otherwise the hidden code is saved.
            if (txtGroup.Text == "")
            {
                group = "";
            }
            else
            {
                group = txtGroup_hidden.Text;
            }


            // Locals for the IX variants, parsed with the same blank-to-zero rule as the fields
            // above.
            decimal fpurchaseothr = 0;
            decimal fsaleothr = 0;
            decimal opurchaseothr = 0;
            decimal fsrateothr = 0;
            decimal fexpiryothr = 0;
            decimal tosaleothr = 0;
            string fpurchasebasisothr = string.Empty;
            string fsalebasisothr = string.Empty;

            if (txtfpurchase_othr.Text != "")
            {
                fpurchaseothr = Convert.ToDecimal(txtfpurchase_othr.Text);
            }
            else
            {
                fpurchaseothr = Convert.ToDecimal("0");
            }
            if (txtfsale_othr.Text != "")
            {
                fsaleothr = Convert.ToDecimal(txtfsale_othr.Text);
            }
            else
            {
                fsaleothr = Convert.ToDecimal("0");
            }
            if (txtopurchase_othr.Text != "")
            {
                opurchaseothr = Convert.ToDecimal(txtopurchase_othr.Text);
            }
            else
            {
                opurchaseothr = Convert.ToDecimal("0");
            }
            if (txtfsrate_othr.Text != "")
            {
                fsrateothr = Convert.ToDecimal(txtfsrate_othr.Text);
            }
            else
            {
                fsrateothr = Convert.ToDecimal("0");
            }
            if (txtfexpiry_othr.Text != "")
            {
                fexpiryothr = Convert.ToDecimal(txtfexpiry_othr.Text);
            }
            else
            {
                fexpiryothr = Convert.ToDecimal("0");
            }
            if (txtosale_othr.Text != "")
            {
                tosaleothr = Convert.ToDecimal(txtosale_othr.Text);
            }
            else
            {
                tosaleothr = Convert.ToDecimal("0");
            }
            // The IX basis values are taken from SelectedValue without a blank check.
            fsalebasisothr = ddlfinalbasis_othr.SelectedValue;
            fpurchasebasisothr = ddlbasis_othr.SelectedValue;
            #endregion
            // Text values have each single quote doubled, so A'B is written as 'A''B'. Decimals
            // are concatenated through their current-culture string, so 0.25 appears as 0.25 only
            // where the decimal separator is a period. The start date is written with the
            // DateTime's own ToString. The ETF and IX rates are wrapped in quotes, while the other
            // rates are not.
            string setClause = "STTRates_CompanyID='" + Convert.ToString(ddlcmpname.SelectedItem.Value).Replace("'", "''") + "', STTRates_ExchangeSegmentID='" + segment.Replace("'", "''") + "', STTRates_RateDelBuy=" + delpurchase + ","
                + " STTRates_DateFrom='" + Dateedit.Value + "',"
                + " STTRates_RateDelSale=" + delsale + ", STTRates_RateSqr=" + soff + ", STTRates_OnAuction='" + auction.Replace("'", "''") + "',"
                + " STTRates_RateFutBuy=" + fpurchase + ", STTRates_RateFutSale=" + fsale + ","
                + "STTRates_RateFutExp=" + fexpiry + ","
                + "STTRates_OptBasis='" + Convert.ToString(ddlbasis.SelectedValue).Replace("'", "''") + "', STTRates_RateOptBuy=" + opurchase + ", STTRates_RateOptSale=" + tosale + ","
                + "STTRates_FSBasis='" + Convert.ToString(ddlfinalbasis.SelectedValue).Replace("'", "''") + "',"
                + "STTRates_RateFS=" + fsrate + ","
                + "STTRates_ApplicableFor='" + Convert.ToString(ddlcharge.SelectedItem.Value).Replace("'", "''") + "',"
                + "STTRates_GnAcCodeControl='" + rmainacc.Replace("'", "''") + "' ,"
                + "STTRates_GnAcCodeUnrealised='" + unracc.Replace("'", "''") + "',"
                + "STTRates_GnAcCodePro='" + proacc.Replace("'", "''") + "',"
                + "STTRates_ModifyUser=" + lastmodifyuser + ","
                + "STTRates_ModifyDateTime='" + modifydate + "',"
                + "STTRates_ChargeGroupID='" + group.Replace("'", "''") + "',"
                + "STTRates_RateDelBuyETF='" + delpurchaseETF + "',"
                + "STTRates_RateDelSaleETF='" + delsaleETF + "',"
                + "STTRates_RateSqrETF='" + soffETF + "',"
                + "STTRates_RateFutBuyIX='" + fpurchaseothr + "',"
                + "STTRates_RateFutSaleIX='" + fsaleothr + "',"
                + "STTRates_OptBasisIX='" + Convert.ToString(fpurchasebasisothr).Replace("'", "''") + "',"
                + "STTRates_RateOptBuyIX='" + opurchaseothr + "',"
                + "STTRates_RateOptSaleIX='" + tosaleothr + "',"
                + "STTRates_RateFutExpIX='" + fexpiryothr + "',"
                + "STTRates_FSBasisIX='" + Convert.ToString(fsalebasisothr).Replace("'", "''") + "',"
                + "STTRates_RateFSIX='" + fsrateothr + "'";
            // Must run before SetFieldValue so the log receives the row's old values. The target
            // column list and the select list pair up by position, and the literal 'U' fills
            // STTRates_Status. The copy includes the ETF columns but not the IX columns.
            oDBEngine.InsertDataFromAnotherTable("Config_STTRates_Log(STTRates_ID, STTRates_CompanyID, STTRates_ExchangeSegmentID, STTRates_ChargeGroupID," +
            " STTRates_DateFrom, STTRates_DateTo, STTRates_RateDelBuy, STTRates_RateDelSale, STTRates_RateSqr, STTRates_OnAuction,STTRates_RateFutBuy,STTRates_RateFutSale,STTRates_RateFutExp,STTRates_OptBasis," +
            "STTRates_RateOptBuy,STTRates_RateOptSale,STTRates_FSBasis,STTRates_RateFS,STTRates_ApplicableFor," +
            "STTRates_GnAcCodeControl,STTRates_GnAcCodeUnrealised,STTRates_GnAcCodePro,STTRates_CreateUser,STTRates_CreateDateTime,STTRates_ModifyUser," +
            "STTRates_ModifyDateTime,STTRates_Status,STTRates_RateDelBuyETF,STTRates_RateDelSaleETF,STTRates_RateSqrETF)", "Config_STTRates",
            "STTRates_ID, STTRates_CompanyID, STTRates_ExchangeSegmentID, STTRates_ChargeGroupID, STTRates_DateFrom, STTRates_DateTo, STTRates_RateDelBuy," +
            " STTRates_RateDelSale, STTRates_RateSqr, STTRates_OnAuction,STTRates_RateFutBuy,STTRates_RateFutSale,STTRates_RateFutExp,STTRates_OptBasis,STTRates_RateOptBuy,STTRates_RateOptSale,STTRates_FSBasis,STTRates_RateFS," +
            "STTRates_ApplicableFor,STTRates_GnAcCodeControl,STTRates_GnAcCodeUnrealised,STTRates_GnAcCodePro,STTRates_CreateUser," +
            "STTRates_CreateDateTime,STTRates_ModifyUser,STTRates_ModifyDateTime,'U',STTRates_RateDelBuyETF,STTRates_RateDelSaleETF,STTRates_RateSqrETF", " STTRates_ID='" + System.Web.HttpContext.Current.Session["KeyVal"].ToString() + "'");
            // Applies the SET clause to the row whose id is in Session["KeyVal"].
            oDBEngine.SetFieldValue("Config_STTRates", setClause, " STTRates_ID='" + System.Web.HttpContext.Current.Session["KeyVal"].ToString() + "'");
            #endregion

        }
        else
        {
            // Any exception in the insert branch becomes a client alert, and the method returns
            // before registering the close script.
            try
            {
                string flag = "";
                // Gets the start dates already stored for the session's segment id and company and
                // for the hidden group code.
                DT = oDBEngine.GetDataTable("select STTRates_DateFrom from Config_STTRates where STTRates_ExchangeSegmentID='" + Session["Usersegid"].ToString() + "' and STTRates_CompanyID='" + Session["LastCompany"].ToString() + "' and STTRates_ChargeGroupID='" + txtGroup_hidden.Text.Replace("'", "''") + "' ");
                for (int i = 0; i < DT.Rows.Count; i++)
                {
                    // Dates are compared by their ToString text, so a stored date counts as a
                    // duplicate only when both values format to the same string, time part
                    // included.
                    if (DT.Rows[i]["STTRates_DateFrom"].ToString() == Convert.ToString(Dateedit.Value))
                    {
                        flag = "checked";
                        // On a match the method returns at once; the close script is never
                        // registered, so the popup stays open.
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript21", "<script>ALERT('');</script>");
                        return;

                    }
                }
                // The loop returns on any match, so execution reaches this point only when flag is
                // still empty.
                if (flag != "checked")
                {

                    // The create date comes from the database's date, and a copy is kept in
                    // Session["cdate"].
                    createdate = oDBEngine.GetDate().ToString();
                    Session["cdate"] = createdate;

                    string connectionString = ConfigurationSettings.AppSettings["DBConnectionDefault"];
                    // The using blocks dispose the command and connection even when
                    // ExecuteNonQuery throws, before the catch below runs.
                    using (SqlConnection connection = new SqlConnection(connectionString))
                    {
                        connection.Open();
                        using (SqlCommand command = new SqlCommand("SttRateInsert", connection))
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            // insert record if not already exist
                            SqlParameter outPutId = new SqlParameter("@ResultId", SqlDbType.BigInt);
                            outPutId.Direction = ParameterDirection.Output;
                            // Each optional selection falls back to an empty string when nothing
                            // is chosen.
                            if (ddlcmpname.SelectedItem != null)
                            {
                                command.Parameters.AddWithValue("@STTRates_CompanyID", ddlcmpname.SelectedItem.Value);
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_CompanyID", "");
                            }

                            // This tests the item count rather than SelectedItem, so a list with
                            // items but no selection throws here and is caught as an alert.
                            if (ddlsegment.Items.Count != 0)
                            {
                                command.Parameters.AddWithValue("@STTRates_ExchangeSegmentID", ddlsegment.SelectedItem.Value);
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_ExchangeSegmentID", "");
                            }
                            // A cleared date editor sends an empty string instead of a date.
                            if (Dateedit.Value != null)
                            {
                                command.Parameters.AddWithValue("@STTRates_DateFrom", Dateedit.Value);
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_DateFrom", "");
                            }
                            // Blank rate boxes send decimal 0; other text is parsed under the
                            // current culture as in the update branch.
                            if (txtdelpurchase.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateDelBuy", Convert.ToDecimal(txtdelpurchase.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateDelBuy", Convert.ToDecimal("0"));
                            }
                            if (txtdelsale.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateDelSale", Convert.ToDecimal(txtdelsale.Text));
                            }
                            else
                            {

                                command.Parameters.AddWithValue("@STTRates_RateDelSale", Convert.ToDecimal("0"));
                            }
                            if (txtsoff.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateSqr", Convert.ToDecimal(txtsoff.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateSqr", Convert.ToDecimal("0"));
                            }
                            if (txtdelpurchaseETF.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateDelBuyETF", Convert.ToDecimal(txtdelpurchaseETF.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateDelBuyETF", Convert.ToDecimal("0"));
                            }
                            if (txtdelsaleETF.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateDelSaleETF", Convert.ToDecimal(txtdelsaleETF.Text));
                            }
                            else
                            {

                                command.Parameters.AddWithValue("@STTRates_RateDelSaleETF", Convert.ToDecimal("0"));
                            }
                            if (txtsoffETF.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateSqrETF", Convert.ToDecimal(txtsoffETF.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateSqrETF", Convert.ToDecimal("0")); ;
                            }
                            if (ddlauction.SelectedItem != null)
                            {
                                command.Parameters.AddWithValue("@STTRates_OnAuction", ddlauction.SelectedItem.Value);
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_OnAuction", "");
                            }
                            if (txtfpurchase.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFutBuy", Convert.ToDecimal(txtfpurchase.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFutBuy", Convert.ToDecimal("0"));
                            }
                            if (txtfsale.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFutSale", Convert.ToDecimal(txtfsale.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFutSale", Convert.ToDecimal("0"));
                            }
                            if (txtopurchase.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateOptBuy", Convert.ToDecimal(txtopurchase.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateOptBuy", Convert.ToDecimal("0"));
                            }
                            if (txtfsrate.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFS", Convert.ToDecimal(txtfsrate.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFS", Convert.ToDecimal("0"));
                            }
                            if (txtfexpiry.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFutExp", Convert.ToDecimal(txtfexpiry.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFutExp", Convert.ToDecimal("0"));
                            }
                            if (txtosale.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateOptSale", Convert.ToDecimal(txtosale.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateOptSale", Convert.ToDecimal("0"));
                            }
                            // Both basis values are passed as selected, with no blank fallback.
                            command.Parameters.AddWithValue("@STTRates_FSBasis", ddlfinalbasis.SelectedValue);
                            command.Parameters.AddWithValue("@STTRates_OptBasis", ddlbasis.SelectedValue);
                            if (txtfpurchase_othr.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFutBuyIX", Convert.ToDecimal(txtfpurchase_othr.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFutBuyIX", Convert.ToDecimal("0"));
                            }
                            if (txtfsale_othr.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFutSaleIX", Convert.ToDecimal(txtfsale_othr.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFutSaleIX", Convert.ToDecimal("0"));
                            }
                            if (txtopurchase_othr.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateOptBuyIX", Convert.ToDecimal(txtopurchase_othr.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateOptBuyIX", Convert.ToDecimal("0"));
                            }
                            if (txtfsrate_othr.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFSIX", Convert.ToDecimal(txtfsrate_othr.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFSIX", Convert.ToDecimal("0"));
                            }
                            if (txtfexpiry_othr.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFutExpIX", Convert.ToDecimal(txtfexpiry_othr.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateFutExpIX", Convert.ToDecimal("0"));
                            }
                            if (txtosale_othr.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_RateOptSaleIX", Convert.ToDecimal(txtosale_othr.Text));
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_RateOptSaleIX", Convert.ToDecimal("0"));
                            }
                            command.Parameters.AddWithValue("@STTRates_FSBasisIX", ddlfinalbasis_othr.SelectedValue);
                            command.Parameters.AddWithValue("@STTRates_OptBasisIX", ddlbasis_othr.SelectedValue);
                            // With nothing selected this sends a single space, unlike the empty
                            // strings used for the other selections.
                            if (ddlcharge.SelectedItem != null)
                            {
                                command.Parameters.AddWithValue("@STTRates_ApplicableFor", ddlcharge.SelectedItem.Value);
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_ApplicableFor", " ");
                            }
                            if (ddlrmainacc.SelectedItem != null)
                            {
                                command.Parameters.AddWithValue("@STTRates_GnAcCodeControl", ddlrmainacc.SelectedItem.Value);
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_GnAcCodeControl", "");
                            }
                            if (ddlunracc.SelectedItem != null)
                            {
                                command.Parameters.AddWithValue("@STTRates_GnAcCodeUnrealised", ddlunracc.SelectedItem.Value);
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_GnAcCodeUnrealised", "");
                            }
                            if (ddlproacc.SelectedItem != null)
                            {
                                command.Parameters.AddWithValue("@STTRates_GnAcCodePro", ddlproacc.SelectedItem.Value);
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_GnAcCodePro", "");
                            }

                            // The create date is the string form of the database date, and the
                            // modify user is empty because this is the insert branch.
                            command.Parameters.AddWithValue("@STTRates_CreateUser", this.createuser);
                            command.Parameters.AddWithValue("@STTRates_CreateDateTime", this.createdate);
                            command.Parameters.AddWithValue("@STTRates_ModifyUser", this.lastmodifyuser);
                            if (txtGroup_hidden.Text != "")
                            {
                                command.Parameters.AddWithValue("@STTRates_ChargeGroupID", txtGroup_hidden.Text);
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@STTRates_ChargeGroupID", "");
                            }
                            // The parameters are bound by name, so their order in the collection
                            // does not matter to the stored procedure.
                            command.Parameters.Add(outPutId);
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                // JavaScriptStringEncode escapes quotes and line breaks in the message so they
                // cannot break the alert's string literal.
                Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript22", "<script>alert('Rate not saved: " + HttpUtility.JavaScriptStringEncode(e1.Message) + "');</script>");
                return;
            }
        }
        // after saving the rates close this window
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript2", "<script>parent.editwin.close();</script>");
    }
    #region Ajax Section

    /// <summary>
    /// Expects "Segment~" followed by a company id. It stores that id in Session["Key"] and replies
    /// "Segment~Y" when tbl_master_companyExchange has at least one row for the company, otherwise
    /// "Segment~N". An argument with "Segment" but no tilde throws at the index [1].
    /// </summary>
    void ICallbackEventHandler.RaiseCallbackEvent(String eventArgument)
    {

        string str = eventArgument.ToString();
        if (str.Split('~')[0] == "Segment")
        {
            Session["Key"] = str.Split('~')[1].ToString();
            DT = oDBEngine.GetDataTable("tbl_master_companyExchange", "exch_segmentId", " exch_compId='" + str.Split('~')[1].Replace("'", "''") + "'");
            if (DT.Rows.Count > 0)
            {
                data = "Segment" + '~' + "Y";
            }
            else
            {
                data = "Segment" + '~' + "N";
            }
        }
    }
    /// <summary>
    /// Returns the reply set by RaiseCallbackEvent earlier in the same callback request.
    /// </summary>
    String ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }
    #endregion
}
