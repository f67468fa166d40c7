/*
 * Builds an export file of registration rows for a chosen date. Clients are chosen by group, by
 * branch or one by one, passed to the SpiceRegistration stored procedure, and its second result
 * table is written as comma-separated text, recorded through sp_Insert_ExportFiles and sent to the
 * browser as a download. RaiseCallbackEvent turns a picked list, sent through the CallServer
 * script function, into an id list that GetCallbackResult hands back to the script's
 * ReceiveServerData. On Generate, fn_Client reads the hidden fields and radio buttons to fill
 * HiddenField_Client, procedure runs the query, and CreatetxtFile writes, records and downloads
 * the file. The result DataSet passes from procedure to CreatetxtFile through
 * ViewState["dataset"], and the file's relative path passes to DownloadFile through
 * ViewState["filespath"].
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxEditors;

public class Management_SPICERegistration : System.Web.UI.Page, ICallbackEventHandler
{
    protected HtmlHead Head1;
    protected ScriptManager ScriptManager1;
    protected ASPxDateEdit dtDate;
    protected DropDownList ddlGroup;
    protected RadioButton rdbranchAll;
    protected RadioButton rdbranchSelected;
    protected DropDownList ddlgrouptype;
    protected UpdatePanel UpdatePanel3;
    protected RadioButton rdddlgrouptypeAll;
    protected RadioButton rdddlgrouptypeSelected;
    protected RadioButton rdbClientALL;
    protected RadioButton rdbClientSelected;
    protected Button btnGenerate;
    protected TextBox txtSelectionID;
    protected DropDownList cmbsearchOption;
    protected ListBox lstSlection;
    protected TextBox txtSelectionID_hidden;
    protected Button btnhide;
    protected HiddenField HiddenField_Client;
    protected HiddenField HiddenField_Group;
    protected HiddenField HiddenField_Branch;
    protected HiddenField hiddencount;
    protected UpdateProgress UpdateProgress1;
    protected UpdatePanel UpdatePanel1;
    protected HtmlForm form1;

    Converter oconverter = new Converter();
    /// <summary>
    /// Uses the DBConnectionDefault connection string, the same one that procedure and
    /// CreatetxtFile open directly.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);

    /// <summary>
    /// Shared by procedure, which fills it, and CreatetxtFile, which reloads it from ViewState
    /// before reading it.
    /// </summary>
    DataSet ds = new System.Data.DataSet();

    /// <summary>
    /// Path relative to the site root, e.g. "ExportFiles/DematBatch/name". It is stored with the
    /// export record and used again by DownloadFile.
    /// </summary>
    private string savefilepath;
    /// <summary>
    /// Physical path of the same file, where CreatetxtFile writes it.
    /// </summary>
    private string filespath;
    /// <summary>
    /// Holds the callback result between RaiseCallbackEvent and GetCallbackResult, which ASP.NET
    /// calls in that order on the same page instance.
    /// </summary>
    private string data;
    protected void Page_Load(object sender, EventArgs e)
    {
        // The SignOff script is only registered here; the rest of Page_Load still runs.
        if (HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }
        if (!IsPostBack)
        {

            // Runs on the first load only, so postbacks keep the date the user picked instead of
            // resetting it to today.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript", "<script language='javascript'>Page_Load();</script>");
            dtDate.EditFormatString = oconverter.GetDateFormat("Date");
            dtDate.Value = DateTime.Today;
        }
        // Registered on every request, postbacks included. CallServer(arg, context) sends arg to
        // RaiseCallbackEvent and gives the result and context to ReceiveServerData.
        string callbackReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        string script = "function CallServer(arg, context){ " + callbackReference + ";}";
        this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", script, true);
    }

    /// <summary>
    /// The argument is "Kind~item,item,...". Each item must contain a ';', or idAndName[1] throws. For
    /// "Group~3;A,5;B", data becomes "Group~3,5". For Clients, each id is cut at its first '-' and
    /// quoted, so "Clients~CL01-X;N" becomes "Clients~'CL01'".
    /// </summary>
    void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        // An argument with no '~' has no second part, and kindAndItems[1] throws.
        string[] kindAndItems = eventArgument.Split('~');
        string[] items = kindAndItems[1].Split(',');
        string ids = "";
        string gcontactid = "";
        string[] idParts;
        for (int p = 0; p < items.Length; p++)
        {
            // Ids of kinds other than Clients are joined as they are, with no quotes, e.g. "3,5".
            if (kindAndItems[0] != "Clients")
            {
                string[] idAndName = items[p].Split(';');
                if (ids == "")
                {
                    ids = idAndName[0];
                    gcontactid = idAndName[0] + ";" + idAndName[1];
                }
                else
                {
                    ids = ids + "," + idAndName[0];
                    gcontactid = gcontactid + "," + idAndName[0] + ";" + idAndName[1];
                }
            }
            else
            {
                string[] idAndName = items[p].Split(';');
                idParts = idAndName[0].Split('-');
                if (ids == "")
                {
                    ids = "'" + idParts[0] + "'";
                    gcontactid = "'" + idParts[0] + "';" + idAndName[1];
                }
                else
                {
                    ids = ids + ",'" + idParts[0] + "'";
                    gcontactid = gcontactid + ",'" + idParts[0] + "';" + idAndName[1];
                }
            }
        }
        // Any kind other than these three leaves data unassigned for this request.
        if (kindAndItems[0] == "Clients")
        {
            data = "Clients~" + ids;
        }
        else if (kindAndItems[0] == "Group")
        {
            data = "Group~" + ids;
        }
        else if (kindAndItems[0] == "Branch")
        {
            data = "Branch~" + ids;
        }
    }
    string ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }

    protected void btnhide_Click(object sender, EventArgs e)
    {
        // ddlGroup "1" means selecting by group. Rebinding clears ddlgrouptype, so it is skipped
        // once HiddenField_Group holds chosen group ids.
        if (ddlGroup.SelectedItem.Value == "1" && HiddenField_Group.Value.Trim() == "")
        {
            BindGroup();
        }
    }
    public void BindGroup()
    {
        // Clearing first keeps repeated calls from adding the types twice.
        ddlgrouptype.Items.Clear();

        DataTable dt = oDBEngine.GetDataTable("tbl_master_groupmaster", "distinct gpm_Type", null);
        if (dt.Rows.Count > 0)
        {
            ddlgrouptype.DataSource = dt;
            ddlgrouptype.DataTextField = "gpm_Type";
            ddlgrouptype.DataValueField = "gpm_Type";
            ddlgrouptype.DataBind();
            // The placeholder is added whether or not any type exists. Its value "0" is what
            // fn_Client treats as no type chosen.
            ddlgrouptype.Items.Insert(0, new ListItem("Select GroupType", "0"));
            dt.Dispose();

        }
        else
            ddlgrouptype.Items.Insert(0, new ListItem("Select GroupType", "0"));

    }

    /// <summary>
    /// When "all clients" is checked, sets HiddenField_Client to the quoted ids of contacts whose
    /// id starts with CL, e.g. "'CL01','CL07'". ddlGroup "1" picks them by group type or by chosen
    /// groups, and any other value picks them by all branches or by chosen branches. When "selected
    /// clients" is checked, the field keeps the value posted with the form.
    /// </summary>
    private void fn_Client()
    {
        if (rdbClientALL.Checked == true)
        {
            string clientIds = null;
            if (ddlGroup.SelectedItem.Value == "1")
            {
                if (rdddlgrouptypeAll.Checked == true)
                {
                    // With the placeholder "0" selected no query runs, so clientIds stays null.
                    if (ddlgrouptype.SelectedItem.Value != "0")
                    {

                        // Single quotes in the type name are doubled to fit inside the SQL
                        // literal, e.g. O'Brien becomes O''Brien.
                        DataTable dtcontactid = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%' and cnt_internalid in(select grp_contactid from tbl_trans_group where  grp_groupmaster in(select gpm_id from tbl_master_groupmaster where gpm_type='" + ddlgrouptype.SelectedItem.Text.Replace("'", "''") + "'))");
                        if (dtcontactid.Rows.Count > 0)
                        {
                            for (int i = 0; i < dtcontactid.Rows.Count; i++)
                            {
                                if (clientIds == null)
                                {
                                    clientIds = "'" + dtcontactid.Rows[i][0].ToString() + "'";
                                }
                                else
                                {
                                    clientIds = clientIds + ",'" + dtcontactid.Rows[i][0].ToString() + "'";
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The regex keeps only digits and commas, e.g. "12, 15;x" becomes "12,15",
                    // which then forms the IN list of group ids.
                    DataTable dtcontactid = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%' and cnt_internalid in(select grp_contactid from tbl_trans_group where grp_groupmaster in(" + Regex.Replace(HiddenField_Group.Value.Trim(), "[^0-9,]", "") + "))");
                    if (dtcontactid.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtcontactid.Rows.Count; i++)
                        {
                            if (clientIds == null)
                            {
                                clientIds = "'" + dtcontactid.Rows[i][0].ToString() + "'";
                            }
                            else
                            {
                                clientIds = clientIds + ",'" + dtcontactid.Rows[i][0].ToString() + "'";
                            }
                        }
                    }



                }
            }
            else
            {
                if (rdbranchAll.Checked == true)
                {
                    // For all branches, the session's userbranchHierarchy value is placed in the
                    // IN list as it is stored.
                    DataTable dtcontactid = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%'  and cnt_branchid in(" + Session["userbranchHierarchy"].ToString() + ")");
                    if (dtcontactid.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtcontactid.Rows.Count; i++)
                        {
                            if (clientIds == null)
                            {
                                clientIds = "'" + dtcontactid.Rows[i][0].ToString() + "'";
                            }
                            else
                            {
                                clientIds = clientIds + ",'" + dtcontactid.Rows[i][0].ToString() + "'";
                            }
                        }
                    }
                }
                else
                {
                    // Chosen branch ids are filtered to digits and commas the same way as the
                    // group ids above.
                    DataTable dtcontactid = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%' and cnt_branchid in(" + Regex.Replace(HiddenField_Branch.Value.Trim(), "[^0-9,]", "") + ")");
                    if (dtcontactid.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtcontactid.Rows.Count; i++)
                        {
                            if (clientIds == null)
                            {
                                clientIds = "'" + dtcontactid.Rows[i][0].ToString() + "'";
                            }
                            else
                            {
                                clientIds = clientIds + ",'" + dtcontactid.Rows[i][0].ToString() + "'";
                            }
                        }
                    }
                }
            }

            // clientIds is still null here when no contact matched.
            HiddenField_Client.Value = clientIds;
        }
    }
    /// <summary>
    /// Runs on Generate: it resolves the clients first so that HiddenField_Client is current before
    /// the stored procedure reads it.
    /// </summary>
    private void procedure()
    {

        fn_Client();
        // The connection is never opened here; SqlDataAdapter.Fill opens a closed connection and
        // closes it again afterwards.
        using (SqlConnection con = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandText = "[SpiceRegistration]";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@date", dtDate.Value);
            // Session values usersegid, LastCompany and ExchangeSegmentID must be set. If any is
            // missing, ToString throws.
            cmd.Parameters.AddWithValue("@segment", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@companyid", Session["LastCompany"].ToString());
            cmd.Parameters.AddWithValue("@MasterSegment", System.Web.HttpContext.Current.Session["ExchangeSegmentID"].ToString());
            cmd.Parameters.AddWithValue("@ClientsID", HiddenField_Client.Value.Trim());
            SqlDataAdapter SqlDA = new SqlDataAdapter();
            SqlDA.SelectCommand = cmd;
            // A timeout of 0 lets the procedure run with no time limit.
            cmd.CommandTimeout = 0;
            // Reset drops any tables left from an earlier fill, so the indexes below refer to this
            // result.
            ds.Reset();
            SqlDA.Fill(ds);
            SqlDA.Dispose();
            ViewState["dataset"] = ds;
            // Two tables are expected: table 0 has filename1 and rowno in its first row, and table
            // 1 holds the rows to export.
            if (ds.Tables[1].Rows.Count == 0)
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "NORECORD3", "NORECORD(1);", true);
            }
            else
            {
                CreatetxtFile();
                ScriptManager.RegisterStartupScript(this, this.GetType(), "Display", "Display();", true);
            }
        }


    }
    /// <summary>
    /// Writes table 1 to a file named by table 0, records it as a "Demat Batch" export with rowno
    /// as its batch number, and then sends it to the browser.
    /// </summary>
    private void CreatetxtFile()
    {
        ds = (DataSet)ViewState["dataset"];
        if (ds.Tables[1].Rows.Count > 0)
        {
            // With filename1 "R1.txt", savefilepath is "ExportFiles/DematBatch/R1.txt".
            // DownloadFile maps "..\" plus that path, which is the same file written at filespath.
            savefilepath = "ExportFiles/DematBatch/" + ds.Tables[0].Rows[0]["filename1"].ToString();
            filespath = Server.MapPath("../ExportFiles/DematBatch/") + ds.Tables[0].Rows[0]["filename1"].ToString();

            // Both folders are created when missing, so the StreamWriter below has a directory to
            // write into.
            if (!System.IO.Directory.Exists(Server.MapPath("../ExportFiles")))
            {
                System.IO.Directory.CreateDirectory(Server.MapPath("../ExportFiles"));
            }
            if (!System.IO.Directory.Exists(Server.MapPath("../ExportFiles/DematBatch")))
            {
                System.IO.Directory.CreateDirectory(Server.MapPath("../ExportFiles/DematBatch"));
            }
            ViewState["filespath"] = savefilepath.Trim();
            // false overwrites any existing file with the same name.
            using (var sw = new StreamWriter(filespath, false))
            {

                var colCount = ds.Tables[1].Columns.Count;
                foreach (DataRow dr in ds.Tables[1].Rows)
                {
                    for (int i = 0; i < colCount; i++)
                    {
                        // A null value writes only its separator, and nothing in the last column. A
                        // row (A, null, C) becomes "A,,C" and a row (A, B, null) becomes "A,B,".
                        // Values are written as they are, with no quoting.
                        if (!Convert.IsDBNull(dr[i]))
                        {
                            if (i == colCount - 1)
                            {
                                sw.Write(dr[i]);
                            }
                            else
                            {
                                sw.Write(dr[i] + ",");
                            }
                        }
                        else if (i < colCount - 1)
                        {
                            sw.Write(",");
                        }
                    }
                    // Every row ends with a newline, the last one included.
                    sw.Write(sw.NewLine);

                }
            }

            string strCnt = System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"];
            using (System.Data.SqlClient.SqlConnection oDbcon = new System.Data.SqlClient.SqlConnection(strCnt))
            {
                oDbcon.Open();
                System.Data.SqlClient.SqlCommand Cmd = new System.Data.SqlClient.SqlCommand("[sp_Insert_ExportFiles]", oDbcon);
                Cmd.CommandType = System.Data.CommandType.StoredProcedure;
                Cmd.Parameters.AddWithValue("@segid", Convert.ToInt32(Session["usersegid"].ToString()));
                Cmd.Parameters.AddWithValue("@file_type", "Demat Batch");
                Cmd.Parameters.AddWithValue("@file_name", ds.Tables[0].Rows[0]["filename1"].ToString());
                Cmd.Parameters.AddWithValue("@userid", HttpContext.Current.Session["userid"]);
                Cmd.Parameters.AddWithValue("@batch_number", ds.Tables[0].Rows[0]["rowno"].ToString());
                Cmd.Parameters.AddWithValue("@file_path", savefilepath);
                Cmd.CommandTimeout = 0;
                // The record stores the relative path savefilepath, not the physical one.
                Cmd.ExecuteNonQuery();
            }
            DownloadFile();
        }
    }
    protected void btnGenerate_Click(object sender, EventArgs e)
    {
        procedure();
    }

    private void DownloadFile()
    {
        // Rebuilds the physical path from the relative one kept in ViewState by CreatetxtFile.
        String filepath = Server.MapPath("..\\" + ViewState["filespath"].ToString());
        System.IO.FileInfo file = new System.IO.FileInfo(filepath);
        // If the file is not found, nothing is sent and the page renders normally.
        if (file.Exists)
        {
            Response.Clear();
            Response.AddHeader("Content-Disposition", "attachment;filename=" + file.Name);
            Response.AddHeader("Content-Length", file.Length.ToString());
            Response.ContentType = "application/octet-stream";
            Response.Flush();
            // Response.End stops the request after the file bytes, so no page markup is added to
            // the download.
            Response.WriteFile(file.FullName);
            Response.End();

        }
    }
}
