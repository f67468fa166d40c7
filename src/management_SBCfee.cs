/*
 * Serves a page that edits or adds one Config_SBC fee row: company, exchange segment, start date,
 * rate, an optional second rate, tax flag, the applicable-for choice, charge group and the posting
 * accounts. On first load, ShowForm fills the controls from the row named by the "id" query value,
 * or fills defaults when that value is "ADD". It records the row key in Session["KeyVal"], and
 * btnSave_Click later reads that key to choose between update and insert. An update first copies
 * the stored row into Config_SBC_Log and then rewrites it; an insert first rejects a repeated
 * start date and then calls the SBCInsert stored procedure. Client calls to CallServer reach
 * RaiseCallbackEvent, which writes its answer into the data field for GetCallbackResult to return.
 */
using System;

public class management_SBCfee : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Holds the rows of the latest account or segment lookup made in RaiseCallbackEvent.
    /// </summary>
    System.Data.DataTable DT = new System.Data.DataTable();
    /// <summary>
    /// Reply for the current client callback, set by RaiseCallbackEvent and returned by
    /// GetCallbackResult; it is left unset when the prefix is unknown or the account lookup finds
    /// no row.
    /// </summary>
    private string data;
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"]);
    /// <summary>
    /// Row key parsed from the "id" query value in ShowForm; stays 0 when that value is absent.
    /// </summary>
    int ID;
    Converter oconverter = new Converter();
    /// <summary>
    /// Result of the charge-group lookup; only element [0,0], the "Name[Code]" text, is used.
    /// </summary>
    string[,] chargeGroup;
    /// <summary>
    /// These fields and the ones below are filled in btnSave_Click and used only within that same
    /// request.
    /// </summary>
    string createdate, createuser, lastmodifyuser, modifydate, group;
    decimal taxrate,taxrate1;
    string segment, reacc,unreacc,rmainacc,unracc;

    protected System.Web.UI.HtmlControls.HtmlHead Head1;
    protected DevExpress.Web.ASPxEditors.ASPxLabel lbl6;
    protected System.Web.UI.WebControls.TextBox txtGroup;
    protected System.Web.UI.WebControls.TextBox txtGroup_hidden;
    protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel1;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlcmpname;
    protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel5;
    protected System.Web.UI.HtmlControls.HtmlTableCell tdlevelsegment;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlsegment;
    protected System.Web.UI.HtmlControls.HtmlTableCell tdsegment;
    protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel2;
    protected System.Web.UI.WebControls.TextBox txtdate;
    protected System.Web.UI.WebControls.Image Image1;
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit Dateedit;
    protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel97;
    protected System.Web.UI.HtmlControls.HtmlTableCell td_fo;
    protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel3;
    protected System.Web.UI.HtmlControls.HtmlTableCell td_old;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtrate;
    protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel4;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddltaxapp;
    protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel10;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox cmbcharge;
    protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel30;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtrate1;
    protected System.Web.UI.HtmlControls.HtmlTableCell td_oldfo;
    protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel40;
    protected System.Web.UI.HtmlControls.HtmlTableRow accfor;
    protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel11;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlrmainacc;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlrsubacc;
    protected System.Web.UI.HtmlControls.HtmlTableCell tdrsubacc;
    protected System.Web.UI.HtmlControls.HtmlTableRow trtranclient;
    protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel7;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlunracc;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlunrsubacc;
    protected System.Web.UI.HtmlControls.HtmlTableCell tdunsubacc;
    protected System.Web.UI.HtmlControls.HtmlTableRow trtrancharge;
    protected System.Web.UI.WebControls.Button btnSave;
    protected System.Web.UI.WebControls.SqlDataSource AccessDataSourceCompany;
    protected System.Web.UI.WebControls.SqlDataSource AccessDataSourcesegment;
    protected System.Web.UI.WebControls.SqlDataSource AccessDataSourceaccount;
    protected System.Web.UI.WebControls.SqlDataSource AccessDataSourceSubAcc;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        // The date format is set before the IsPostBack test, so it applies to postbacks as well as
        // to the first load.
        Dateedit.EditFormatString = oconverter.GetDateFormat("Date");
        if (!IsPostBack)
        {
            // Runs only on first load, so a postback such as Save keeps the values the user
            // entered and does not reload them from the database.
            ShowForm();

            txtGroup.Attributes.Add("onkeyup", "CallAjax(this,'GroupHrchyCH',event)");
        }
        // CallServer is registered on every request; its argument has the form "prefix~value", and
        // the server reply goes to the client function ReceiveServerData.
        String cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        String callbackScript = "function CallServer(arg, context)" + "{ " + cbReference + ";}";
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
    }
    protected void ddlrsubacc_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {

        // e.Parameter carries the main account code chosen on the client.
        FillSubAccount(e.Parameter);
    }

    /// <summary>
    /// Rebinds the received-side sub-account list to the given main account; an empty code returns
    /// early and leaves the list as it was.
    /// </summary>
    protected void FillSubAccount(string account)
    {
        if (String.IsNullOrEmpty(account))
        {
            return;
        }
        // This data source is shared with FillUnSubAccount, so its first parameter holds whatever
        // the latest call set, and the DataBind that follows uses that value.
        AccessDataSourceSubAcc.SelectParameters[0].DefaultValue = account;

        ddlrsubacc.DataBind();
    }
    protected void ddlunrsubacc_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {

        FillUnSubAccount(e.Parameter);
    }

    /// <summary>
    /// Same steps as FillSubAccount, but it binds the tax-side sub-account list.
    /// </summary>
    protected void FillUnSubAccount(string account)
    {
        if (String.IsNullOrEmpty(account))
        {
            return;
        }
        AccessDataSourceSubAcc.SelectParameters[0].DefaultValue = account;

        ddlunrsubacc.DataBind();
    }

    private void ShowForm()
    {
      

        // Every value other than "ADD", including a missing id, takes the edit path; with no id,
        // ID stays 0 and the lookups below ask for SBC_ID=0.
        if (Request.QueryString["id"] != "ADD")
        {
            string[,] comp;
            comp = oDBEngine.GetFieldValue("tbl_master_companyexchange", "exch_segmentid", " exch_internalid='" + System.Web.HttpContext.Current.Session["usersegid"].ToString() + "'", 1);
            // A segment code of "ZZ" shows the two cells for the second rate and hides td_old;
            // every other code does the reverse.
            if (comp[0, 0] == "ZZ")
            {
                td_fo.Visible = true;
                td_oldfo.Visible = true;
                td_old.Visible = false;

            }
            else
            {
                td_fo.Visible = false;
                td_oldfo.Visible = false;
                td_old.Visible = true;

            }
            if (Request.QueryString["id"] != null)
            {
                // int.Parse throws on an id that is not numeric; the parsed key is then kept in
                // session so that btnSave_Click updates this row.
                ID = int.Parse(Request.QueryString["id"]);
                System.Web.HttpContext.Current.Session["KeyVal"] = ID;
            }
            // The start date can't be changed on an existing row.
            Dateedit.Enabled = false;
            string[,] fillarr;

            // Under "ZZ" the read also takes SBC_RateOPT as column 11, and fillarr[0,11] is read
            // only in that case, at the txtrate1 assignment.
            if (comp[0, 0] == "ZZ")
            {
                if (ID != 0)
                {
                    fillarr = oDBEngine.GetFieldValue("Config_SBC", "SBC_CompanyID,SBC_ExchangeSegmentID,SBC_DateFrom,SBC_Rate,SBC_STApplicable,SBC_ApplicableFor,SBC_GnAcCode,SBC_SbAcCode,SBC_GnAcCodeST,SBC_SbAcCodeST,SBC_ChargeGroupID,SBC_RateOPT", " SBC_ID=" + ID + "", 12);
                }
                else
                {
                    fillarr = oDBEngine.GetFieldValue("Config_SBC", "SBC_CompanyID,SBC_ExchangeSegmentID,SBC_DateFrom,SBC_Rate,SBC_STApplicable,SBC_ApplicableFor,SBC_GnAcCode,SBC_SbAcCode,SBC_GnAcCodeST,SBC_SbAcCodeST,SBC_ChargeGroupID,SBC_RateOPT", " SBC_ID=" + ID + "", 12);
                }
            }
            else
            {

                if (ID != 0)
                {

                    fillarr = oDBEngine.GetFieldValue("Config_SBC", "SBC_CompanyID,SBC_ExchangeSegmentID,SBC_DateFrom,SBC_Rate,SBC_STApplicable,SBC_ApplicableFor,SBC_GnAcCode,SBC_SbAcCode,SBC_GnAcCodeST,SBC_SbAcCodeST,SBC_ChargeGroupID", " SBC_ID=" + ID + "", 11);
                }
                else
                {
                    fillarr = oDBEngine.GetFieldValue("Config_SBC", "SBC_CompanyID,SBC_ExchangeSegmentID,SBC_DateFrom,SBC_Rate,SBC_STApplicable,SBC_ApplicableFor,SBC_GnAcCode,SBC_SbAcCode,SBC_GnAcCodeST,SBC_SbAcCodeST,SBC_ChargeGroupID", " SBC_ID=" + ID + "", 11);
                }

            }
            // Columns of fillarr follow the select list: 0 company, 1 segment, 2 start date, 3
            // rate, 4 tax flag, 5 applicable-for, 6 and 7 received accounts, 8 and 9 tax accounts,
            // 10 charge group.
            ddlcmpname.Value = fillarr[0, 0];
            ddlcmpname.ClientEnabled = false;

            ddlsegment.ClientEnabled = false;
            string ExcSeg = fillarr[0, 1];
            // A stored segment of "0" skips the client display() call; any other value runs it.
            if (ExcSeg != "0")
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "script", "<script>display();</script>");
            }
            ddlsegment.Value = fillarr[0, 1];
            // An empty start date leaves the editor blank; Convert.ToDateTime parses the text by
            // the current culture.
            if (fillarr[0, 2] != "")
            {
                Dateedit.Value = Convert.ToDateTime(fillarr[0, 2]);
            }
            else
            {
                Dateedit.Value = null;
            }
            txtrate.Text = fillarr[0, 3];
            if (comp[0, 0] == "ZZ")
            {
                txtrate1.Text = fillarr[0, 11];
            }
            ddltaxapp.Value = fillarr[0, 4];
            // The client script chosen here depends on the text the combo shows once its value is
            // set. ASP.NET ignores a second startup script with the same type and key, so each of
            // the keys js1, js, test and test1 runs at most once.
            if (ddltaxapp.Text == "Yes")
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "js1", "<script>displayt();</script>");
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "js1", "<script>displaynott();</script>");
            }
            cmbcharge.Value = fillarr[0, 5];
            // Three cases are handled: "None" hides the accounts, and any other value shows them
            // in a layout that depends on whether the tax flag reads "Yes" or "No"; if the flag
            // reads neither, no "js" script is registered.
            if (cmbcharge.Text == "None")
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "js", "<script>displaynotaccount();</script>");
            }
            else if (cmbcharge.Text != "None" && ddltaxapp.Text == "Yes")
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "js", "<script>displayaccount();</script>");
            }
            else if (cmbcharge.Text != "None" && ddltaxapp.Text == "No")
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "js", "<script>displayaccount1();</script>");
            }
            ddlrmainacc.Value = fillarr[0, 6];
            ddlrsubacc.Value = fillarr[0, 7];
            // The sub-account part is shown only when the stored code is not "0" and the combo
            // accepted the value. The list is then bound to the stored main account so that the
            // selection can show.
            if (fillarr[0, 7] != "0" && ddlrsubacc.Value != null)
            {

                this.Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "test", "<script>displaysubclient();</script>");
                FillSubAccount(ddlrmainacc.Value.ToString());
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "test", "<script>displaysubclientnot();</script>");
            }
            ddlunracc.Value = fillarr[0, 8];
            ddlunrsubacc.Value = fillarr[0, 9];
            if (fillarr[0, 9] != "0" && ddlunrsubacc.Value != null)
            {

                // Same rule for the tax-side accounts; this binding uses ddlunracc's stored main
                // account.
                FillUnSubAccount(ddlunracc.Value.ToString());
                this.Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "test1", "<script>displaytax();</script>");
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "test1", "<script>displaytaxnot();</script>");
            }

            // A blank charge group clears the text box and ends the method; only the group lookup
            // below is skipped.
            if (fillarr[0, 10].Trim() == "")
            {
                txtGroup.Text = "";
                return;
            }
            // Builds the display text as name plus code in brackets, with a null name treated as
            // empty: name "Equity" and code "EQ1" give "Equity[EQ1]". The hidden box keeps the
            // bare code, which the save reads.
            chargeGroup = oDBEngine.GetFieldValue("Master_ChargeGroup", "(isnull(ChargeGroup_Name,''))+'[' + ChargeGroup_Code+']'as d", "ChargeGroup_Type='2'and ChargeGroup_Code='" + fillarr[0, 10] + "'", 1);
            txtGroup.Text = chargeGroup[0, 0];
            txtGroup_hidden.Text = fillarr[0, 10];
        }
        else
        {
            // In add mode the company comes from Session["LastCompany"] and the segment name from
            // Session["userlastsegment"]; both combos are then locked.
            ddlcmpname.Value = Session["LastCompany"].ToString();
            string[,] seg;
            seg = oDBEngine.GetFieldValue("tbl_master_segment", "seg_name", " seg_id='" + System.Web.HttpContext.Current.Session["userlastsegment"].ToString() + "'", 1);
            string[,] comp;
            comp = oDBEngine.GetFieldValue("tbl_master_companyexchange", "exch_segmentid", " exch_internalid='" + System.Web.HttpContext.Current.Session["usersegid"].ToString() + "'", 1);
            if (comp[0, 0] == "ZZ")
            {
                td_fo.Visible = true;
                td_oldfo.Visible = true;
                td_old.Visible = false;

            }
            else
            {
                td_fo.Visible = false;
                td_oldfo.Visible = false;
                td_old.Visible = true;
            }
            // The segment text is set unless the lookup returned the string "n".
            if (seg[0, 0] != "n")
            {
                ddlsegment.Text = seg[0, 0];
            }
            ddlcmpname.ClientEnabled = false;

            ddlsegment.ClientEnabled = false;

            // A placeholder item is put at the top of both main-account lists.
            ddlunracc.Items.Insert(0, new DevExpress.Web.ASPxEditors.ListEditItem("--Select --"));
            ddlunracc.Value = "--Select Account--";
            ddlrmainacc.Items.Insert(0, new DevExpress.Web.ASPxEditors.ListEditItem("--Select --"));
            ddlrmainacc.Value = "--Select Account--";
            ddltaxapp.Value = "No";
            cmbcharge.Value = "All";
            if (ddltaxapp.Text == "Yes")
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "js1", "<script>displayt();</script>");
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "js1", "<script>displaynott();</script>");
            }
            txtdate.Text = "";
            Dateedit.Value = DateTime.Today;
            txtrate.Text = "";
            txtrate1.Text = "";
            // A key of 0 tells btnSave_Click to insert rather than update.
            System.Web.HttpContext.Current.Session["KeyVal"] = 0;
        }
    }
    protected void btnSave_Click(object sender, EventArgs e)
    {
        Convert.ToInt32(System.Web.HttpContext.Current.Session["userid"].ToString());
        createuser = System.Web.HttpContext.Current.Session["userid"].ToString();
        // A non-zero KeyVal means edit mode, and only then are the modifying user and time
        // recorded. The key comes from session, so it reflects the latest ShowForm run in this
        // session.
        if (int.Parse(System.Web.HttpContext.Current.Session["KeyVal"].ToString()) != 0)
        {
            lastmodifyuser = System.Web.HttpContext.Current.Session["userid"].ToString();
        }
        else
        {
            lastmodifyuser = "";
        }
        if (int.Parse(System.Web.HttpContext.Current.Session["KeyVal"].ToString()) != 0)
        {
            modifydate = oDBEngine.GetDate().ToString();
        }
        else
        {
            modifydate = "";
        }
        if (int.Parse(System.Web.HttpContext.Current.Session["KeyVal"].ToString()) != 0)
        {
            segment = ddlsegment.SelectedItem.Value.ToString();
            // A sub-account that shows "0" or nothing is saved as "0"; otherwise the value of the
            // selected item is used. The three blocks below follow the same rule.
            if (ddlrsubacc.Text == "0")
            {
                reacc = "0";
            }
            else if (ddlrsubacc.Text == "")
            {
                reacc = "0";
            }
            else
            {
                reacc = ddlrsubacc.SelectedItem.Value.ToString();
            }
            if (ddlunrsubacc.Text == "0")
            {
                unreacc = "0";
            }
            else if (ddlunrsubacc.Text == "")
            {
                unreacc = "0";
            }
            else
            {
                unreacc = ddlunrsubacc.SelectedItem.Value.ToString();
            }
            // An empty rate is saved as 0. Other text goes through Convert.ToDecimal, which uses
            // the current culture and throws on text that is not a number.
            if (txtrate.Text == "")
            {
                taxrate = 0;
            }
            else
            {
                taxrate = Convert.ToDecimal(txtrate.Text);
            }
            if (txtrate1.Text == "")
            {
                taxrate1 = 0;
            }
            else
            {
                taxrate1 = Convert.ToDecimal(txtrate1.Text);
            }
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

            // The hidden code is saved only while the visible group text is non-empty; clearing
            // the text saves an empty group even if the hidden box still holds a code.
            if (txtGroup.Text == "")
            {
                group = "";
            }
            else
            {
                group = txtGroup_hidden.Text;
            }
            // Text values pass through SqlText, which doubles single quotes, while both rates are
            // written without quotes as decimal literals.
            string setClause = "SBC_CompanyID='" + SqlText(ddlcmpname.SelectedItem.Value) + "',SBC_ExchangeSegmentID='" + SqlText(segment) + "',SBC_DateFrom='" + SqlText(Dateedit.Value) + "',SBC_Rate=" + taxrate
            + ",SBC_RateOPT=" + taxrate1 + ",SBC_ApplicableFor='" + SqlText(cmbcharge.SelectedItem.Value) + "',SBC_STApplicable='" + SqlText(ddltaxapp.SelectedItem.Value) + "',SBC_GnAcCode='" + SqlText(rmainacc) + "',SBC_SbAcCode='" + SqlText(reacc)
            + "',SBC_GnAcCodeST='" + SqlText(unracc) + "',SBC_SbAcCodeST='" + SqlText(unreacc) + "',SBC_ModifyUser='" + SqlText(lastmodifyuser) + "',SBC_ModifyDateTime='" + SqlText(modifydate)
            + "',SBC_ChargeGroupID='" + group.Replace("'", "''") + "'";            

            // The current row is copied into the log with status 'U' before the update, so the log
            // keeps the previous values; running it after SetFieldValue would log the new ones.
            oDBEngine.InsertDataFromAnotherTable("Config_SBC_Log(SBC_ID, SBC_CompanyID, SBC_ExchangeSegmentID, SBC_ChargeGroupID, SBC_DateFrom, SBC_DateTo, SBC_Rate, SBC_STApplicable, SBC_ApplicableFor, SBC_GnAcCode,SBC_SbAcCode,SBC_GnAcCodeST,SBC_SbAcCodeST,SBC_CreateUser,SBC_CreateDate,SBC_ModifyUser,SBC_ModifyDateTime,SBC_Status,SBC_RateOPT)", "Config_SBC", "SBC_ID, SBC_CompanyID, SBC_ExchangeSegmentID, SBC_ChargeGroupID, SBC_DateFrom, SBC_DateTo, SBC_Rate, SBC_STApplicable, SBC_ApplicableFor, SBC_GnAcCode,SBC_SbAcCode,SBC_GnAcCodeST,SBC_SbAcCodeST,SBC_CreateUser,SBC_CreateDate,SBC_ModifyUser,SBC_ModifyDateTime,'U',SBC_RateOPT", " SBC_ID='" + System.Web.HttpContext.Current.Session["KeyVal"].ToString() + "'");

            oDBEngine.SetFieldValue("Config_SBC", setClause, " SBC_ID='" + System.Web.HttpContext.Current.Session["KeyVal"].ToString() + "'");
        }

        else
        {


            try
            {
                string checkDateFrom = "";
                // Looks for existing rows with the same segment, company and charge group. Segment
                // and company come from session, not from the combos.
                System.Data.DataTable checkdatafrom = oDBEngine.GetDataTable("select SBC_DateFrom from Config_SBC where SBC_ExchangeSegmentID='" + Session["Usersegid"].ToString() + "' and SBC_CompanyID='" + Session["LastCompany"].ToString() + "' and SBC_ChargeGroupID='" + txtGroup_hidden.Text.Replace("'", "''") + "' ");
                for (int cd = 0; cd < checkdatafrom.Rows.Count; cd++)
                {

                    // Start dates are compared as strings, so a duplicate is found only when the
                    // stored value and the editor value format to the same text.
                    if (checkdatafrom.Rows[cd]["SBC_DateFrom"].ToString() == Convert.ToString(Dateedit.Value))
                    {
                        checkDateFrom = "checked";
                        // On a duplicate, the client ALERT function is called and the method
                        // returns early, which skips the close script at the end so the popup
                        // stays open.
                        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript21", "<script>ALERT('');</script>");
                        return;
                    }
                }
                if (checkDateFrom != "checked")
                {
                    // The creation time comes from the database engine and is also kept in
                    // Session["cdate"].
                    createdate = oDBEngine.GetDate().ToString();
                    System.Web.HttpContext.Current.Session["cdate"] = createdate;

                    string ConnectString = System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"];
                    System.Data.SqlClient.SqlConnection SaveMIS_Connection = new System.Data.SqlClient.SqlConnection(ConnectString);
                    SaveMIS_Connection.Open();
                    System.Data.SqlClient.SqlCommand SaveMIS_CMD = new System.Data.SqlClient.SqlCommand("SBCInsert", SaveMIS_Connection);
                    SaveMIS_CMD.CommandType = System.Data.CommandType.StoredProcedure;
                    // Each nullable control sends an empty string when nothing is selected, so the
                    // stored procedure always gets every parameter.
                    if (ddlcmpname.SelectedItem != null)
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_CompanyID", ddlcmpname.SelectedItem.Value);
                    }
                    else
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_CompanyID", "");
                    }
                    if (ddlsegment.Items.Count != 0)
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_ExchangeSegmentID", ddlsegment.SelectedItem.Value);
                    }
                    else
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_ExchangeSegmentID", "");
                    }
                    if (Dateedit.Value != null)
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_DateFrom", Dateedit.Value);
                    }
                    else
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_DateFrom", "");
                    }
                    SaveMIS_CMD.Parameters.AddWithValue("@SBC_ApplicableFor", cmbcharge.SelectedItem.Value);
                    if (txtrate.Text != "")
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_Rate", Convert.ToDecimal(txtrate.Text));
                    }
                    else
                    {

                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_Rate", Convert.ToDecimal("0"));
                    }
                    if (ddlrmainacc.SelectedItem != null)
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_GnAcCode", ddlrmainacc.SelectedItem.Value);
                    }
                    else
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_GnAcCode", "");
                    }
                    if (ddlunracc.SelectedItem != null)
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_GnAcCodeST", ddlunracc.SelectedItem.Value);
                    }
                    else
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_GnAcCodeST", "");
                    }
                    if (ddlrsubacc.SelectedItem != null)
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_SbAcCode", ddlrsubacc.SelectedItem.Value);
                    }
                    else
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_SbAcCode", "");
                    }
                    if (ddlunrsubacc.SelectedItem != null)
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_SbAcCodeST", ddlunrsubacc.SelectedItem.Value);
                    }
                    else
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_SbAcCodeST", "");
                    }
                    if (ddltaxapp.SelectedItem != null)
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_STApplicable", ddltaxapp.SelectedItem.Value);
                    }
                    else
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_STApplicable", "");
                    }
                    SaveMIS_CMD.Parameters.AddWithValue("@SBC_CreateUser", createuser);
                    SaveMIS_CMD.Parameters.AddWithValue("@SBC_CreateDate", createdate);
                    // On insert this is always the empty string, because KeyVal is 0 in this
                    // branch.
                    SaveMIS_CMD.Parameters.AddWithValue("@SBC_ModifyUser", lastmodifyuser);                    
                    if (txtGroup_hidden.Text != "")
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_ChargeGroupID", txtGroup_hidden.Text);
                    }
                    else
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_ChargeGroupID", "");
                    }
                    if (txtrate1.Text != "")
                    {
                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_OptRate", Convert.ToDecimal(txtrate1.Text));
                    }
                    else
                    {

                        SaveMIS_CMD.Parameters.AddWithValue("@SBC_OptRate", Convert.ToDecimal("0"));
                    }
                    // Any exception from the checks, the conversions or this call goes to the
                    // catch below, and the row is not saved.
                    SaveMIS_CMD.ExecuteNonQuery();
                    SaveMIS_Connection.Close();
                }

            }
            catch (Exception ex)
            {
                // The message is encoded as a JavaScript string so that quotes in it can't end the
                // alert text; the return keeps the edit window open.
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript22", "<script>alert('SBC fee not saved: " + System.Web.HttpUtility.JavaScriptStringEncode(ex.Message) + "');</script>");
                return;
            }
        }
        // Reached after an update or a successful insert; it closes the parent's editwin popup.
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript2", "<script>parent.editwin.close();</script>");
    }

    /// <summary>
    /// Convert.ToString turns null into an empty string, and each single quote is doubled: "A'B"
    /// becomes "A''B".
    /// </summary>
    private static string SqlText(object value)
    {
        return Convert.ToString(value).Replace("'", "''");
    }

    /// <summary>
    /// Typed access to the request profile, cast from Context.Profile.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    /// <summary>
    /// Typed access to the application instance, cast to ASP.global_asax.
    /// </summary>
    protected new ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }

    void System.Web.UI.ICallbackEventHandler.RaiseCallbackEvent(String eventArgument)
    {
        // The prefix chooses the lookup and the part after '~' is its key. The three handled
        // prefixes need that second part, or strarr[1] throws.
        string[] strarr = eventArgument.Split('~');
        if (strarr[0] == "AccRel")
        {
            Session["Key"] = strarr[1].ToString();
            DT = oDBEngine.GetDataTable(" Master_MainAccount ", "MainAccount_SubLedgerType", " MainAccount_AccountCode='" + strarr[1].Replace("'", "''") + "'");

            if (DT.Rows.Count > 0)
            {

                if (DT.Rows[0]["MainAccount_SubLedgerType"].ToString() == "Custom")
                    data = "AccRel" + '~' + "Y";
                else
                    data = "AccRel" + '~' + "N";
            }
        }
        // Same test for the tax-side main account, answered with the "AccUnRel" prefix.
        if (strarr[0] == "AccUnRel")
        {
            Session["Key"] = strarr[1].ToString();
            DT = oDBEngine.GetDataTable(" Master_MainAccount ", "MainAccount_SubLedgerType", " MainAccount_AccountCode='" + strarr[1].Replace("'", "''") + "'");
            if (DT.Rows.Count > 0)
            {

                if (DT.Rows[0]["MainAccount_SubLedgerType"].ToString() == "Custom")
                    data = "AccUnRel" + '~' + "Y";
                else
                    data = "AccUnRel" + '~' + "N";
            }
        }

        // Answers Y when the company has at least one exchange-segment row, and N when it has
        // none.
        if (strarr[0] == "Segment")
        {
            Session["Key"] = strarr[1].ToString();
            DT = oDBEngine.GetDataTable("tbl_master_companyExchange", "exch_segmentId", " exch_compId='" + strarr[1].Replace("'", "''") + "'");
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
    /// Returns the reply that RaiseCallbackEvent stored during this same callback request.
    /// </summary>
    String System.Web.UI.ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }
}
