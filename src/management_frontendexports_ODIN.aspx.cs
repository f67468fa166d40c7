/*
 * Builds export files from stored-procedure results, writes them under the site's ExportFiles
 * folder, logs them in the database and sends them to the browser as downloads. A DevExpress
 * callback runs the fetch first. procedure() stores the DataSet in Session["dsFetch"] and
 * ViewState["dataset"]. The Show button then dispatches on the format and export dropdowns to a
 * writer. That writer reads the stored DataSet, takes file name, date and batch number from a
 * file-info table, fills savefilepath and path, writes one line per row, calls
 * sp_Insert_ExportFiles and ends with DownloadExportFile(). The manual position export fetches its
 * own data, numbers its batch from Trans_ExportFiles and writes a CSV with a header. A separate
 * ASP.NET client callback turns a selection string into an id list.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Data.SqlClient;
using DevExpress.Web;

using System.Data.SqlTypes;
using DevExpress.Web.ASPxClasses;

using System.Drawing.Imaging;

public partial class management_frontendexports_ODIN : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// The DataSet of the current request. It is reloaded from Session["dsFetch"] or
    /// ViewState["dataset"] by the writers, or filled by a fetch.
    /// </summary>
    DataSet ds;
    /// <summary>
    /// Relative name of the export file, without extension, such as ExportFiles/UCI/ABC_X1. It is
    /// set by a writer and read afterwards by DownloadExportFile() and by the sp_Insert_ExportFiles
    /// call.
    /// </summary>
    string savefilepath;
    /// <summary>
    /// Physical path the writers open with StreamWriter. It must name the same file as savefilepath
    /// plus ".txt".
    /// </summary>
    string path;
    /// <summary>
    /// Text before the first '~' of the panel callback parameter. It is echoed back to the client
    /// in cpIsSpData.
    /// </summary>
    string ReportType;
    /// <summary>
    /// Result of RaiseCallbackEvent, held until ASP.NET asks for it through GetCallbackResult in
    /// the same callback.
    /// </summary>
    string data;
    DBEngine oDBEngine = new DBEngine(string.Empty);

    #region Page_Load

    /// <summary>
    /// Runs on a DevExpress panel callback. It fetches the export data and tells client script
    /// which report the callback was for. The fetched DataSet stays in Session["dsFetch"] for the
    /// Show button's postback.
    /// </summary>
    protected void GnrcCallBackPanel_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        // Cleared first, so cpIsSpData carries ReportType only once the fetch below has returned.
        GnrcCallBackPanel.JSProperties["cpIsSpData"] = null;

        string parameter = e.Parameter;
        // A parameter without '~' gives a one-element array, so ReportType is then the whole
        // parameter.
        string[] strValues = parameter.Split('~');
        ReportType = strValues[0];
        if (DDLformat.SelectedItem.Value == "ODIN" || DDLformat.SelectedItem.Value == "Odinfront")
        {
            procedure();
        }
        else if (DDLformat.SelectedItem.Value == "ODIN")
        ODINprocedure();
        else
            procedure();

        // Client script reads cpIsSpData after the callback. It holds the first '~' part, for
        // example "X" for "X~Y".
        GnrcCallBackPanel.JSProperties["cpIsSpData"] = ReportType;
    }

    /// <summary>
    /// Fetches the Export_Protector data into Session["dsFetch"], but only for a Group selection
    /// with a group type chosen, or a Branch selection. Any other combination resets the dropdowns
    /// and warns the user with client script.
    /// </summary>
    private void ODINprocedure()
    {
       
        
        // For example, "Group" with ddlgrouptype at index 0 fails the test and takes the else
        // branch.
        if ((ddlGroup.SelectedItem.Text == "Group" && ddlgrouptype.SelectedIndex != 0) || (ddlGroup.SelectedItem.Text == "Branch"))
        {
            string[] key = new string[9];
            string[] status = new string[9];
            string[] val = new string[9];
            // An "ALL" radio button wins over the hidden-field selection. The same rule holds for
            // clients, groups and branches below.
            string segmentId = rdbSegmentAll.Checked == true ? "ALL" : HiddenField_Segment.Value;
            string ClientId = rdbClientALL.Checked == true ? "ALL" : HiddenField_Client.Value;

            string bygroup = ddlGroup.SelectedItem.Text;
            string sel_Group = String.Empty;
            string sel_Branch = String.Empty;
            // Only the list that matches the group-by mode is filled; the other stays an empty
            // string.
            if (bygroup == "Group")
            {
                sel_Group = rdddlgrouptypeAll.Checked == true ? "ALL" : HiddenField_Group.Value;
            }
            else if (bygroup == "Branch")
            {
                sel_Branch = rdbranchAll.Checked == true ? "ALL" : HiddenField_Branch.Value;
            }



            key[0] = "SelectedGroupBy";
            key[1] = "SelectedGroupType";
            key[2] = "SelectedBranch";
            key[3] = "SelectedSegments";
            key[4] = "SelectedClient";
            key[5] = "FinYear";
            key[6] = "CompanyID";
            status[0] = "V";
            status[1] = "V";
            status[2] = "V";
            status[3] = "V";
            status[4] = "V";
            status[5] = "V";
            status[6] = "V";

            val[0] = bygroup;
            val[1] = sel_Group;
            val[2] = sel_Branch;
            val[3] = segmentId;
            val[4] = ClientId;
            // Both session values must be present. ToString() on a missing entry throws
            // NullReferenceException.
            val[5] = Session["LastFinYear"].ToString();
            val[6] = Session["LastCompany"].ToString();
            ds = SQLProcedures.SelectProcedureArrDS("Export_Protector", key, status, val);
            Session["dsFetch"] = ds;
        }
        else
        {
            // Puts both dropdowns back on their first item before the scripts re-run the page's
            // client setup.
            DDLformat.SelectedIndex = 0;
            ddlGroup.SelectedIndex = 0;
            // Scripts are registered only for export types 10, 8 and 3. For any other export type
            // the dropdowns are reset without a message.
            if (DDLexport.SelectedItem.Value == "10")
            {
                Page.ClientScript.RegisterStartupScript(GetType(), "JScriptodin2", "<script language='javascript'>Page_Load();</script>");
                Page.ClientScript.RegisterStartupScript(GetType(), "JScript12", "<script language='javascript'>insert();</script>");
                Page.ClientScript.RegisterStartupScript(GetType(), "JScriptodin", "<script language='javascript'>alert('Improper Combination.Please Select Again.');</script>");
            }
            else if (DDLexport.SelectedItem.Value == "8")
            {
                Page.ClientScript.RegisterStartupScript(GetType(), "JScriptodin2", "<script language='javascript'>Page_Load();</script>");
                Page.ClientScript.RegisterStartupScript(GetType(), "JScript12", "<script language='javascript'>insert_DDLexport(8);</script>");
                Page.ClientScript.RegisterStartupScript(GetType(), "JScriptodin", "<script language='javascript'>alert('Improper Combination.Please Select Again.');</script>");
            }
            else if (DDLexport.SelectedItem.Value == "3")
            {
                Page.ClientScript.RegisterStartupScript(GetType(), "JScriptodin2", "<script language='javascript'>Page_Load();</script>");
                Page.ClientScript.RegisterStartupScript(GetType(), "JScript12", "<script language='javascript'>insert_DDLexport(3);</script>");
                Page.ClientScript.RegisterStartupScript(GetType(), "JScriptodin", "<script language='javascript'>alert('Improper Combination.Please Select Again.');</script>");
            }
           
        }

    }



    /// <summary>
    /// Chooses the export by format. TAW with TAW_POS fetches and writes in this request. ODIN and
    /// Odinfront use the DataSet the earlier panel callback left in the session. Any other format
    /// writes the client master file.
    /// </summary>
    protected void btn_show_Click(object sender, EventArgs e)
    {
        if (DDLformat.SelectedItem.Value == "TAW" && HiddenField_WhichTAWType.Value == "TAW_POS")
        {
            // procedure() must run first, because fn_RMSLimitForTAW reads the ViewState["dataset"]
            // that procedure() fills.
            procedure();
            fn_RMSLimitForTAW("POS");
        }
        else if (DDLformat.SelectedItem.Value == "ODIN" || DDLformat.SelectedItem.Value == "Odinfront")
        {
            // fn_selection needs Session["dsFetch"] from a prior callback. Without it, the writers
            // fail when they read ds.Tables.
            fn_selection();
        }
        else if (DDLformat.SelectedItem.Value == "ODIN")
        {
            Export_ODINProtactorFile();
        }

        else
            fn_NeatClientMaster();

    }


    protected void DownloadExportFile()
    {
        // The path is resolved relative to the page's folder. For example, savefilepath
        // "ExportFiles/UCI/ABC_X1" maps to ..\ExportFiles\UCI\ABC_X1.txt.
        string servpath = Server.MapPath("..\\" + savefilepath) + ".txt";
        FileInfo objFile = new FileInfo(servpath);
        // If the file is missing, nothing is sent and the method returns. The rest of the request
        // then continues as normal.
        if (objFile.Exists)
        {
            Response.Clear();
            Response.AddHeader("Content-Disposition", "attachment;filename=" + objFile.Name);
            // The Content-Length is taken from the file on disk, so the file must be written and
            // closed before this call.
            Response.AddHeader("Content-Length", objFile.Length.ToString());
            Response.ContentType = "application/octet-stream";
            // Response.End aborts the thread with a ThreadAbortException, so any code placed after
            // a call to DownloadExportFile() or DownLoadFiles never runs. Callers therefore make this
            // their last step.
            Response.Flush();
            Response.WriteFile(objFile.FullName);
            Response.End();
        }
    }
    /// <summary>
    /// Same as DownloadExportFile, but with an explicit relative name and extension. For example,
    /// ("ExportFiles/UCI/ABC_X1", "txt") serves ..\ExportFiles\UCI\ABC_X1.txt.
    /// </summary>
    protected void DownLoadFiles(string FName, string Ext)
    {
        string servpath = Server.MapPath("..\\" + FName) + "." + Ext;
        FileInfo objFile = new FileInfo(servpath);
        if (objFile.Exists)
        {
            Response.Clear();
            Response.AddHeader("Content-Disposition", "attachment;filename=" + objFile.Name);
            Response.AddHeader("Content-Length", objFile.Length.ToString());
            Response.ContentType = "application/octet-stream";
            Response.Flush();
            Response.WriteFile(objFile.FullName);
            Response.End();
        }
    }

    /// <summary>
    /// Writes the pipe-separated investor client file from Session["dsFetch"]. Table 0 holds the
    /// rows and row 0 of table 1 holds filename, date and record. It then logs the file as INVCLNT
    /// and sends it.
    /// </summary>
    private void fn_InvestorClientAdditionModification()
    {
        // Session["dsFetch"] must hold a DataSet with at least two tables. If table 0 has rows,
        // table 1 needs a row 0.
        ds = (DataSet)Session["dsFetch"];

        if (ds.Tables[0].Rows.Count > 0)
        {
           
            // savefilepath and path must name the same file, because DownloadExportFile() rebuilds the
            // physical path from savefilepath plus ".txt". For example, filename "ABC" and date "X1"
            // give ExportFiles/UCI/ABC_X1.
            savefilepath = "ExportFiles/UCI/" + ds.Tables[1].Rows[0]["filename"].ToString() + '_' + ds.Tables[1].Rows[0]["date"].ToString();
            path = Server.MapPath("../ExportFiles/UCI/") + ds.Tables[1].Rows[0]["filename"].ToString() + '_' + ds.Tables[1].Rows[0]["date"].ToString() + '.' + "txt";
         
            // ExportFiles is created before its UCI subfolder.
            if (!Directory.Exists(Server.MapPath("../ExportFiles")))
            {
                Directory.CreateDirectory(Server.MapPath("../ExportFiles"));
            }
            if (!Directory.Exists(Server.MapPath("../ExportFiles/UCI")))
            {
                Directory.CreateDirectory(Server.MapPath("../ExportFiles/UCI"));

            }

            // false overwrites any earlier file of the same name instead of appending to it.
            using (StreamWriter outputFile = new StreamWriter(path, false))
            {
                int x = ds.Tables[0].Columns.Count;

                foreach (DataRow Row in ds.Tables[0].Rows)
                {

                    // Rows without a ucc or branchcode are skipped. If every row is skipped, an
                    // empty file is still logged and sent.
                    if (Row["ucc"] != System.DBNull.Value && Row["branchcode"] != System.DBNull.Value)
                    {
                        for (int i = 0; i < x; i++)
                        {

                            // Every written line has one pipe fewer than the column count. For
                            // example, the values A, null, C give "A||C". A null in the last
                            // column writes nothing.
                            if (!Convert.IsDBNull(Row[i]))
                            {
                                if (i == x - 1)
                                { // Don't append pipe after the last column
                                    outputFile.Write(Row[i]);
                                }
                                else if (i < x - 1)
                                {
                                    outputFile.Write(Row[i] + "|");
                                }
                            }
                            else
                            {
                                if (i < x - 1)
                                {
                                    outputFile.Write("|");
                                }

                            }
                        }
                        outputFile.Write(outputFile.NewLine);
                    }
                }
            }

            
            string strConnString = System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"];
            using (SqlConnection con = new SqlConnection(strConnString))
            {
                con.Open();

                
                // Logs the written file with its segment, type, name, user, batch number and
                // relative path.
                using (SqlCommand cmd = new SqlCommand("[sp_Insert_ExportFiles]", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@segid", Convert.ToInt32(Session["usersegid"].ToString()));
                    cmd.Parameters.AddWithValue("@file_type", "INVCLNT");
                    cmd.Parameters.AddWithValue("@file_name", ds.Tables[1].Rows[0]["filename"].ToString());
                    cmd.Parameters.AddWithValue("@userid", System.Web.HttpContext.Current.Session["userid"]);
                    // The batch number is the "record" value of the file-info row, passed as text.
                    cmd.Parameters.AddWithValue("@batch_number", ds.Tables[1].Rows[0]["record"].ToString());
                    cmd.Parameters.AddWithValue("@file_path", savefilepath);

                    // A timeout of 0 lets the command wait without limit.
                    cmd.CommandTimeout = 0;
                    cmd.ExecuteNonQuery();

                }
            }
            // This comes last, because a sent file ends the response.
            DownloadExportFile();
        }
        else
        {
           
            // No rows: the client-side norecord() function is called instead of a download.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "norecord", "norecord();", true);
        }
    }
    /// <summary>
    /// Same as fn_InvestorClientAdditionModification, except that the fields are joined with
    /// commas. For example, the values A, null, C give "A,,C". It uses the same folder, name
    /// pattern and INVCLNT log type.
    /// </summary>
    private void fn_InvestorClientAdditionModification2()
    {
        ds = (DataSet)Session["dsFetch"];

        if (ds.Tables[0].Rows.Count > 0)
        {
            savefilepath = "ExportFiles/UCI/" + ds.Tables[1].Rows[0]["filename"].ToString() + '_' + ds.Tables[1].Rows[0]["date"].ToString();
            path = Server.MapPath("../ExportFiles/UCI/") + ds.Tables[1].Rows[0]["filename"].ToString() + '_' + ds.Tables[1].Rows[0]["date"].ToString() + ".txt";

            if (!Directory.Exists(Server.MapPath("../ExportFiles")))
            {
                Directory.CreateDirectory(Server.MapPath("../ExportFiles"));
            }
            if (!Directory.Exists(Server.MapPath("../ExportFiles/UCI")))
            {
                Directory.CreateDirectory(Server.MapPath("../ExportFiles/UCI"));

            }

            using (StreamWriter outputFile = new StreamWriter(path, false))
            {
                int x = ds.Tables[0].Columns.Count;

                foreach (DataRow Row in ds.Tables[0].Rows)
                {

                    if (Row["ucc"] != System.DBNull.Value && Row["branchcode"] != System.DBNull.Value)
                    {
                        for (int i = 0; i < x; i++)
                        {
                            if (!Convert.IsDBNull(Row[i]))
                            {
                                if (i == x - 1)
                                { // Don't append comma after the last column
                                    outputFile.Write(Row[i]);
                                }
                                else if (i < x - 1)
                                {
                                    outputFile.Write(Row[i] + ",");
                                }
                            }
                            else
                            {
                                if (i < x - 1)
                                {
                                    outputFile.Write(",");
                                }

                            }
                        }
                        outputFile.Write(outputFile.NewLine);
                    }
                }
            }

            string strConnString = System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"];
            using (SqlConnection con = new SqlConnection(strConnString))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("[sp_Insert_ExportFiles]", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@segid", Convert.ToInt32(Session["usersegid"].ToString()));
                    cmd.Parameters.AddWithValue("@file_type", "INVCLNT");
                    cmd.Parameters.AddWithValue("@file_name", ds.Tables[1].Rows[0]["filename"].ToString());
                    cmd.Parameters.AddWithValue("@userid", System.Web.HttpContext.Current.Session["userid"]);
                    cmd.Parameters.AddWithValue("@batch_number", ds.Tables[1].Rows[0]["record"].ToString());
                    cmd.Parameters.AddWithValue("@file_path", savefilepath);

                    cmd.CommandTimeout = 0;
                    cmd.ExecuteNonQuery();
                }
            }
            DownloadExportFile();
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "norecord", "norecord();", true);
        }
    }
    /// <summary>
    /// Fetches manual positions for the chosen date, client, group and segment selection through
    /// Export_OdinManualPosition. It writes them as a CSV with a header under ExportFiles/POSITION,
    /// logs the batch in Trans_ExportFiles and sends the file.
    /// </summary>
    private void procedureforodinmanualposition()
    {
        string[] key = new string[6];
        string[] status = new string[6];
        string[] val = new string[6];


        key[0] = "CompanyID";
        key[1] = "ClientId";
        key[2] = "PositionDate";
        key[3] = "GrpType";
        key[4] = "GrpId";
        key[5] = "SegmentID";


        status[0] = "V";
        status[1] = "V";
        // PositionDate is marked "D", while the other parameters are marked "V".
        status[2] = "D";
        status[3] = "V";
        status[4] = "V";
        status[5] = "V";


        val[0] = HttpContext.Current.Session["LastCompany"].ToString().Trim();
        // The three client radio buttons are tested in turn, and a later checked one overwrites an
        // earlier one. If none is checked, val[1] stays null.
        if (rdbClientALL.Checked == true)
            val[1] = "ALL";
        if (radPOAClient.Checked == true)
            val[1] = "POA";
        if (rdbClientSelected.Checked == true)
            val[1] = HiddenField_Client.Value;
        val[2] = dtdate.Value.ToString().Trim();

        // Group-by value "0" sends BRANCH with the branch list. Value "1" sends the group type's
        // text with the group list. Any other value sends BRANCHGROUP with the branch group list.
        // Its "ALL" still depends on rdbranchAll.
        if (ddlGroup.SelectedItem.Value.ToString() == "0")
        {
            val[3] = "BRANCH";
            if (rdbranchAll.Checked == true)
                val[4] = "ALL";
            else
                val[4] = HiddenField_Branch.Value;
        }
        else if (ddlGroup.SelectedItem.Value.ToString() == "1")
        {
            val[3] = ddlgrouptype.SelectedItem.Text.Trim();
            if (rdddlgrouptypeAll.Checked == true)
                val[4] = "ALL";
            else
                val[4] = HiddenField_Group.Value;
        }
        else
        {
            val[3] = "BRANCHGROUP";
            if (rdbranchAll.Checked == true)
                val[4] = "ALL";
            else
                val[4] = HiddenField_BranchGroup.Value;
        }
        if (rdbSegmentAll.Checked == true)
        {
            val[5] = "ALL";
        }
        else
        {
            val[5] = HiddenField_Segment.Value;
        }
        ds = SQLProcedures.SelectProcedureArrDS("[Export_OdinManualPosition]", key, status, val);
        // A result with no tables, or with an empty first table, gives the same "No Record Found"
        // scripts.
        if (ds.Tables.Count > 0)
        {
            if (ds.Tables[0].Rows.Count > 0)
            {
                // The batch number is taken before the file is logged, so the logged row becomes
                // the next call's maximum. For example, existing batches 1 to 4 give "5" and a
                // file named MANUAL_POSITION_yyyyMMdd_5.csv.
                string MaxNumber = GetFileDetail("FileMaxNumberforodin", "").Trim();
                string FileName = GetFileDetail("GetFileNameforodin", MaxNumber).Trim();
                string FilePath = Server.MapPath("../ExportFiles/POSITION/" + FileName);
                CreateCSVFile(ds.Tables[0], FilePath);
                FileInfo fileToDownload = new FileInfo(FilePath);
                // The batch is logged only when the CSV exists on disk. Download then ends the
                // response.
                if (fileToDownload.Exists)
                {
                    Record_CreatedExportFilesforodin(MaxNumber, "ExportFiles/POSITION/" + FileName, FileName);
                    Download(FilePath);
                }
            }
            else
            {
                Page.ClientScript.RegisterStartupScript(GetType(), "JScriptodin2", "<script language='javascript'>Page_Load();</script>");
                Page.ClientScript.RegisterStartupScript(GetType(), "JScriptodin", "<script language='javascript'>alert('No Record Found.');</script>");
                Page.ClientScript.RegisterStartupScript(GetType(), "JScriptodin1", "<script language='javascript'>setparam();</script>");
            }
        }
        else
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "JScriptodin21", "<script language='javascript'>Page_Load();</script>");
            Page.ClientScript.RegisterStartupScript(GetType(), "JScriptodin1", "<script language='javascript'>alert('No Record Found.');</script>");
            Page.ClientScript.RegisterStartupScript(GetType(), "JScriptodin11", "<script language='javascript'>setparam();</script>");
        }
    }


    /// <summary>
    /// Inserts the Trans_ExportFiles row for a manual position file. Its MANUAL_POSITION type and
    /// segment are the ones GetFileDetail counts when it picks the next batch number.
    /// </summary>
    int Record_CreatedExportFilesforodin(string MaxNumber, string FilePath, string FileName)
    {
        string field = @"ExportFiles_Segment,ExportFiles_Type,ExportFiles_Name,ExportFiles_BatchNumber,ExportFiles_Path,
			ExportFiles_CreateUser,ExportFiles_CreateDateTime";
        // Text values are wrapped in single quotes with inner quotes doubled. MaxNumber goes in
        // unquoted as a number. GetDate() is evaluated by SQL Server.
        string fldvalue = "'" + Session["UserSegID"].ToString().Replace("'", "''") + "','MANUAL_POSITION','" + FileName.Replace("'", "''") + "'," + MaxNumber + ",'" + FilePath.Replace("'", "''") + "','" + Session["UserID"].ToString().Replace("'", "''") + "'," + "GetDate()";
        
        return oDBEngine.InsurtFieldValue("Trans_ExportFiles", field, fldvalue);
    }

    /// <summary>
    /// Dispatches on the export type to a writer. Most writers read Session["dsFetch"]; type 11
    /// runs its own fetch. Export values not listed here produce nothing.
    /// </summary>
    private void fn_selection()
    {
        ds = (DataSet)Session["dsFetch"];

        if (DDLexport.SelectedItem.Value == "0" || DDLexport.SelectedItem.Value == "1")
        {
            fn_InvestorClientAdditionModification();
        }
        else if (DDLexport.SelectedItem.Value == "2")
        {
            fn_InvestorClientAdditionModification2();
        }
        else if (DDLexport.SelectedItem.Value == "11")
        {

            procedureforodinmanualposition();
        }
        else if (DDLexport.SelectedItem.Value == "4")
        {
            fn_Holdingwthcollateral();
        }
        else if (DDLexport.SelectedItem.Value == "5")
        {
            fn_T1Holding();
        }
        else if (DDLexport.SelectedItem.Value == "8")
        {
            fn_CLIENTSEGMENT();
        }
        else if (DDLexport.SelectedItem.Value == "9")
        {
            fn_CLIENTPRODUCT();
        }
        else if (DDLexport.SelectedItem.Value == "10")
        {
            // In this branch, table 2 lists the selected exchanges, one per row, by their
            // "exchange" column. It must have a row 0, or the test below throws.
            ds = (DataSet)Session["dsFetch"];
            int rows = ds.Tables[2].Rows.Count;
            if (ds.Tables[0].Rows.Count > 0)
            {
                // fn_INVCLIENTSEGMENT ends the response once it has sent its file. Only the first
                // call reached here completes.
                if (rdbSegmentAll.Checked == true)
                {
                    fn_INVCLIENTSEGMENT();
                }
                // If the first exchange is none of the three named values and not all segments are
                // chosen, no file is written.
                if (ds.Tables[2].Rows[0]["exchange"].ToString() == "NSE - CM")
                {
                    if (rows == 1)
                    {
                        fn_INVCLIENTSEGMENT();
                    }

                    else if (ds.Tables[2].Rows[1]["exchange"].ToString() == "NSE - FO")
                    {
                        fn_INVCLIENTSEGMENT();
                    }

                    else
                    {
                        fn_INVCLIENTSEGMENT();
                    }
                }

                else if (ds.Tables[2].Rows[0]["exchange"].ToString() == "NSE - FO")
                {
                    if (rows == 1)
                    {
                        fn_INVCLIENTSEGMENT();
                    }

                    else if (ds.Tables[2].Rows[1]["exchange"].ToString() == "NSE - CM")
                    {
                        fn_INVCLIENTSEGMENT();
                    }

                    else
                    {
                        fn_INVCLIENTSEGMENT();
                    }
                }

                else if (ds.Tables[2].Rows[0]["exchange"].ToString() == "BSE - CM")
                {
                    if (rows == 1)
                    {
                        fn_INVCLIENTSEGMENT();
                    }

                    else if (ds.Tables[2].Rows[1]["exchange"].ToString() == "NSE - CM")
                    {
                        fn_INVCLIENTSEGMENT();
                    }

                    else
                    {
                        fn_INVCLIENTSEGMENT();
                    }
                }
            }

            else
            {
                // An empty table 0 re-runs the client setup and shows "No Record Found" instead of
                // writing.
                Page.ClientScript.RegisterStartupScript(GetType(), "JScriptodin2", "<script language='javascript'>Page_Load();</script>");
                Page.ClientScript.RegisterStartupScript(GetType(), "JScript12", "<script language='javascript'>insert();</script>");
                Page.ClientScript.RegisterStartupScript(GetType(), "JScriptodin", "<script language='javascript'>alert('No Record Found.');</script>");
            }


        }


    }

    /// <summary>
    /// Writes the comma-separated investor segment file from Session["dsFetch"], logs it as
    /// INVESTORSEGMENT and sends it. It does not check table 0 for rows; fn_selection does that
    /// first.
    /// </summary>
    private void fn_INVCLIENTSEGMENT()
    {
        ds = (DataSet)Session["dsFetch"];

        // Unlike the other UCI files, filename and date are joined without '_' and the record is
        // appended. For example, "ABC", "X1" and "7" give ExportFiles/UCI/ABCX1_7.
        savefilepath = "ExportFiles/UCI/" + ds.Tables[1].Rows[0]["filename"].ToString() + ds.Tables[1].Rows[0]["date"].ToString() + '_' + ds.Tables[1].Rows[0]["record"].ToString();
        path = Server.MapPath("../ExportFiles/UCI/") + ds.Tables[1].Rows[0]["filename"].ToString() + ds.Tables[1].Rows[0]["date"].ToString() + '_' + ds.Tables[1].Rows[0]["record"].ToString() + ".txt";

        if (!Directory.Exists(Server.MapPath("../ExportFiles")))
        {
            Directory.CreateDirectory(Server.MapPath("../ExportFiles"));
        }
        if (!Directory.Exists(Server.MapPath("../ExportFiles/UCI")))
        {
            Directory.CreateDirectory(Server.MapPath("../ExportFiles/UCI"));

        }

        using (StreamWriter outputFile = new StreamWriter(path, false))
        {
            int x = ds.Tables[0].Columns.Count;

            foreach (DataRow Row in ds.Tables[0].Rows)
            {
                // Rows without a ucccode or crg_exchange are skipped.
                if (Row["ucccode"] != System.DBNull.Value && Row["crg_exchange"] != System.DBNull.Value)
                {
                    for (int i = 0; i < x; i++)
                    {
                        if (!Convert.IsDBNull(Row[i]))
                        {

                            if (i == x - 1)
                            { // Don't append comma after the last column
                                outputFile.Write(Row[i]);
                            }
                            else
                            {
                                outputFile.Write(Row[i] + ",");
                            }
                        }
                        else if (i < x - 1)
                        {
                            // As in the UCI writers, a null value writes only its comma, and
                            // nothing in the last column.
                            outputFile.Write(",");
                        }
                    }
                    outputFile.Write(outputFile.NewLine);
                }
            }
        }

        string strConnString = System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"];
        using (SqlConnection con = new SqlConnection(strConnString))
        {
            con.Open();
            using (SqlCommand cmd = new SqlCommand("[sp_Insert_ExportFiles]", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@segid", Convert.ToInt32(Session["usersegid"].ToString()));
                cmd.Parameters.AddWithValue("@file_type", "INVESTORSEGMENT");
                cmd.Parameters.AddWithValue("@file_name", ds.Tables[1].Rows[0]["filename"].ToString());
                cmd.Parameters.AddWithValue("@userid", System.Web.HttpContext.Current.Session["userid"]);
                cmd.Parameters.AddWithValue("@batch_number", ds.Tables[1].Rows[0]["record"].ToString());
                cmd.Parameters.AddWithValue("@file_path", savefilepath);

                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
            }
        }
        DownloadExportFile();
    }

    /// <summary>
    /// Writes the pipe-separated exposure limit file from the DataSet that procedure() put in
    /// ViewState in the same request. It then logs the file as EXPOSURE and sends it.
    /// </summary>
    private void fn_RMSLimitForTAW(string TAWType)
    {
        ds = (DataSet)ViewState["dataset"];
        // Here the data is in table 1 and the file info in row 0 of table 2, one table later than
        // in the UCI writers.
        if (ds.Tables[1].Rows.Count > 0)
        {
            // For example, filename "ABC" and date "X1" give ExportFiles/EXPOSURE/ABC_X1 and the
            // physical file ABC_X1.txt.
            savefilepath = "ExportFiles/EXPOSURE/" + ds.Tables[2].Rows[0]["filename"].ToString() + '_' + ds.Tables[2].Rows[0]["date"].ToString();
            path = Server.MapPath("../ExportFiles/EXPOSURE/") + ds.Tables[2].Rows[0]["filename"].ToString() + '_' + ds.Tables[2].Rows[0]["date"].ToString() + ".txt";

            if (!Directory.Exists(Server.MapPath("../ExportFiles")))
            {
                Directory.CreateDirectory(Server.MapPath("../ExportFiles"));
            }
            if (!Directory.Exists(Server.MapPath("../ExportFiles/EXPOSURE")))
            {
                Directory.CreateDirectory(Server.MapPath("../ExportFiles/EXPOSURE"));
            }

            using (StreamWriter outputFile = new StreamWriter(path, false))
            {
                int x = ds.Tables[1].Columns.Count;
                // Every row is written; this writer has no key-column filter.
                foreach (DataRow Row in ds.Tables[1].Rows)
                {
                    for (int i = 0; i < x; i++)
                    {
                        // write the data with pipe seperated.
                        if (!Convert.IsDBNull(Row[i]))
                        {
                            if (i == x - 1)
                            { // Don't append pipe after the last column
                                outputFile.Write(Row[i]);
                            }
                            else
                            {
                                outputFile.Write(Row[i] + "|");
                            }
                        }
                        else if (i < x - 1)
                        {

                            // A null value writes only its pipe, and nothing in the last column.
                            outputFile.Write("|");

                        }
                    }
                    outputFile.Write(outputFile.NewLine);
                }
            }

            string strConnString = System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"];
            using (SqlConnection con = new SqlConnection(strConnString))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("[sp_Insert_ExportFiles]", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@segid", Convert.ToInt32(Session["usersegid"].ToString()));
                    cmd.Parameters.AddWithValue("@file_type", "EXPOSURE");
                    cmd.Parameters.AddWithValue("@file_name", ds.Tables[2].Rows[0]["filename"].ToString());
                    cmd.Parameters.AddWithValue("@userid", System.Web.HttpContext.Current.Session["userid"]);
                    cmd.Parameters.AddWithValue("@batch_number", ds.Tables[2].Rows[0]["record"].ToString());
                    cmd.Parameters.AddWithValue("@file_path", savefilepath);

                    cmd.CommandTimeout = 0;
                    cmd.ExecuteNonQuery();

                }
            }
            DownloadExportFile();
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "norecord", "norecord();", true);
        }
    }
    #endregion


    #region Fetch, writers and downloads

    /// <summary>
    /// Loads the tables of Export_FrontEnd for the chosen format, export type, date and selection
    /// into ds, for fn_selection on a later postback (session) and for the limit writer in this
    /// request (ViewState).
    /// </summary>
    private void procedure()
    {
        // Calls Export_FrontEnd with eleven named parameters.
        string[] key = new string[11];
        string[] status = new string[11];
        string[] val = new string[11];
        string bygroup = ddlGroup.SelectedItem.Text;
        key[0] = "SelectedGroupBy";
        key[1] = "SelectedGroupType";
        key[2] = "SelectedBranch";
        key[3] = "SelectedSegments";
        key[4] = "SelectedClient";
        key[5] = "FinYear";
        key[6] = "CompanyID";
        key[7] = "Format";
        key[8] = "ExportType";
        key[9] = "TAWType";
        key[10] = "ExportDate";
        // Parameters 0 to 9 are marked "V"; the export date at index 10 is marked "D".
        for (int i = 0; i < 10; i++)
            status[i] = "V";
        status[10] = "D";
        val[0] = bygroup;
        // The group list is sent only for "Group" mode and is empty otherwise.
        val[1] = bygroup == "Group" ? (rdddlgrouptypeAll.Checked ? "ALL" : HiddenField_Group.Value) : "";
        // For example, "Branch Group" with rdbranchAll unchecked sends
        // HiddenField_BranchGroup.Value. "Branch" sends HiddenField_Branch.Value, and "Group"
        // sends "".
        val[2] = bygroup == "Group" ? "" : (rdbranchAll.Checked ? "ALL" : bygroup == "Branch Group" ? HiddenField_BranchGroup.Value : HiddenField_Branch.Value);
        val[3] = rdbSegmentAll.Checked ? "ALL" : HiddenField_Segment.Value;
        val[4] = rdbClientALL.Checked ? "ALL" : HiddenField_Client.Value;
        val[5] = Session["LastFinYear"].ToString();
        val[6] = Session["LastCompany"].ToString();
        val[7] = DDLformat.SelectedItem.Value;
        val[8] = DDLexport.SelectedItem.Value;
        val[9] = HiddenField_WhichTAWType.Value;
        val[10] = dtdate.Value.ToString();
        ds = SQLProcedures.SelectProcedureArrDS("Export_FrontEnd", key, status, val);
        Session["dsFetch"] = ds;
        ViewState["dataset"] = ds;
    }

    /// <summary>
    /// These wrappers pick only the folder, the logged file type and the separator for WriteExport.
    /// </summary>
    private void fn_Holdingwthcollateral()
    {
        WriteExport("HOLDING", "HOLDINGCOLLATERAL", "|");
    }

    private void fn_T1Holding()
    {
        WriteExport("HOLDING", "T1HOLDING", "|");
    }

    private void fn_CLIENTSEGMENT()
    {
        WriteExport("UCI", "CLIENTSEGMENT", ",");
    }

    private void fn_CLIENTPRODUCT()
    {
        WriteExport("UCI", "CLIENTPRODUCT", ",");
    }

    private void fn_NeatClientMaster()
    {
        WriteExport("UCI", "CLIENTMASTER", ",");
    }

    /// <summary>
    /// The protector file goes to the UCI folder but is pipe-separated, unlike the other UCI
    /// exports here.
    /// </summary>
    private void Export_ODINProtactorFile()
    {
        WriteExport("UCI", "PROTECTOR", "|");
    }

    /// <summary>
    /// Writes table 0 of Session["dsFetch"] to ExportFiles/folder/filename_date.txt, a line a row
    /// with its fields joined by separator (a null field empty), records it and sends it; table 1,
    /// row 0 holds filename, date and record.
    /// </summary>
    private void WriteExport(string folder, string fileType, string separator)
    {
        // No rows: the client-side norecord() is called and the method returns before table 1 is
        // read.
        ds = (DataSet)Session["dsFetch"];
        if (ds.Tables[0].Rows.Count == 0)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "norecord", "norecord();", true);
            return;
        }
        DataRow file = ds.Tables[1].Rows[0];
        savefilepath = "ExportFiles/" + folder + "/" + file["filename"].ToString() + '_' + file["date"].ToString();
        // path is derived from savefilepath, so the written file and the one DownloadExportFile()
        // looks for share one name.
        path = Server.MapPath("../" + savefilepath) + ".txt";
        // CreateDirectory creates any missing folder level and does nothing when the folder
        // exists.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (StreamWriter outputFile = new StreamWriter(path, false))
            foreach (DataRow Row in ds.Tables[0].Rows)
                outputFile.WriteLine(string.Join(separator, Array.ConvertAll(Row.ItemArray, Convert.ToString)));
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        using (SqlCommand cmd = new SqlCommand("[sp_Insert_ExportFiles]", con))
        {
            con.Open();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@segid", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@file_type", fileType);
            cmd.Parameters.AddWithValue("@file_name", file["filename"].ToString());
            cmd.Parameters.AddWithValue("@userid", Session["userid"]);
            cmd.Parameters.AddWithValue("@batch_number", file["record"].ToString());
            cmd.Parameters.AddWithValue("@file_path", savefilepath);
            // No CommandTimeout is set here, so the SqlCommand default applies instead of the 0
            // used by the older writers.
            cmd.ExecuteNonQuery();
        }
        DownloadExportFile();
    }

    /// <summary>
    /// "FileMaxNumberforodin": the next manual position batch number of the segment;
    /// "GetFileNameforodin": the file name of batch value.
    /// </summary>
    private string GetFileDetail(string kind, string value)
    {
        // The name uses the date from oDBEngine.GetDate(). For example, value "5" gives
        // MANUAL_POSITION_yyyyMMdd_5.csv.
        if (kind == "GetFileNameforodin")
            return "MANUAL_POSITION_" + oDBEngine.GetDate().ToString("yyyyMMdd") + "_" + value + ".csv";
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        using (SqlCommand cmd = new SqlCommand("select isnull(max(ExportFiles_BatchNumber), 0) + 1 from Trans_ExportFiles where ExportFiles_Type = 'MANUAL_POSITION' and ExportFiles_Segment = @segment", con))
        {
            // Session["UserSegID"] must parse as an integer, or Convert.ToInt32 throws.
            cmd.Parameters.AddWithValue("@segment", Convert.ToInt32(Session["UserSegID"].ToString()));
            con.Open();
            return cmd.ExecuteScalar().ToString();
        }
    }

    /// <summary>Writes the column names, then a line a row, comma-separated, creating the folder.</summary>
    private void CreateCSVFile(DataTable table, string filePath)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        // false overwrites an existing file.
        using (StreamWriter writer = new StreamWriter(filePath, false))
        {
            string[] names = new string[table.Columns.Count];
            for (int i = 0; i < names.Length; i++)
                names[i] = table.Columns[i].ColumnName;
            // The header line holds the column names in table order, followed by one line per row.
            // A null field is written as "".
            writer.WriteLine(string.Join(",", names));
            foreach (DataRow row in table.Rows)
                writer.WriteLine(string.Join(",", Array.ConvertAll(row.ItemArray, Convert.ToString)));
        }
    }

    /// <summary>Sends the file at the full path as a download, as DownloadExportFile() does, and ends
    /// the response.</summary>
    private void Download(string filePath)
    {
        FileInfo objFile = new FileInfo(filePath);
        // A missing file sends nothing, and the method returns without ending the response.
        if (objFile.Exists)
        {
            Response.Clear();
            Response.AddHeader("Content-Disposition", "attachment;filename=" + objFile.Name);
            Response.AddHeader("Content-Length", objFile.Length.ToString());
            Response.ContentType = "application/octet-stream";
            Response.Flush();
            Response.WriteFile(objFile.FullName);
            Response.End();
        }
    }

    /// <summary>
    /// The selection: "Kind~id;name,id;name". Clients come back quoted ("Clients~'CL01','CL02'"),
    /// the other kinds as their ids ("Group~3,5").
    /// </summary>
    void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        // The argument must contain '~', or kind[1] throws IndexOutOfRangeException.
        string[] kind = eventArgument.Split('~');
        string[] items = kind[1].Split(',');
        string list = "";
        for (int i = 0; i < items.Length; i++)
        {
            // Only the part before the first ';' is kept. For example, "3;North" becomes "3".
            string id = items[i].Split(';')[0];
            if (kind[0] == "Clients")
                id = "'" + id.Split('-')[0] + "'";
            list += (i == 0 ? "" : ",") + id;
        }
        // For example, "Group~3;North,5;South" gives "Group~3,5".
        data = kind[0] + "~" + list;
    }

    /// <summary>
    /// ASP.NET calls this after RaiseCallbackEvent in the same callback, so data holds that call's
    /// result.
    /// </summary>
    string ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }
    #endregion
}
