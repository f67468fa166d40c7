/*
 * Imports an uploaded fixed-width offline batch file through a stored procedure and reports how
 * many records were inserted and rejected. BtnSave_Click saves the upload under a random name,
 * copies it to a second folder, and reads only the first two lines: the header's depository id
 * must match the session user's, and the second line gives the client, batch and execution date
 * for a duplicate check. The import procedure then reads the copy itself. Rejected rows are kept
 * in ViewState so that btnExport_Click can export them on a later postback.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI;
using System.IO;

public partial class management_frmOfflineBatch_Nsdl : System.Web.UI.Page
{
    #region variables
    /// <summary>
    /// Parallel arrays, where index k of each describes one procedure parameter (name, type code,
    /// value). They hold 20 slots but BtnSave_Click fills only 0 to 6.
    /// </summary>
    public string[] InputName = new string[20];
    public string[] InputType = new string[20];
    public string[] InputValue = new string[20];
    /// <summary>
    /// path is the copy handed to the database as FilePath, and FileName is its random name.
    /// </summary>
    private string path, FileName;
    private DBEngine oDbengine = new DBEngine(string.Empty);
    private ExcelFile objExcel = new ExcelFile();
    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs on every request. SignOff only registers a client script, so the rest of Page_Load
        // still runs when no user is in session.
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>");        
        if (HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }
        if (!IsPostBack)
        {
            // Only on first load, so a date the user has edited survives postbacks.
            dtexec.Value = oDbengine.GetDate();
        }
        // Hidden on every request, postbacks included. Click handlers run after Page_Load, so
        // BtnSave_Click can show them again for that response only.
        lblTotal.Visible = false;
        lblRejected.Visible = false;
        lblInserted.Visible = false;
        tabRejectExp.Visible = false;
    }


    protected void BtnSave_Click(object sender, EventArgs e)
    {
        try
        {

            // A zero-length upload skips the whole import and shows the blank-file alert.
            if (NSDLSelectFile.FileContent.Length != 0)
            {
                path = string.Empty;
                FileName = string.Empty;
                int Rejectedrecords = 0;
                int Insertedrecords = 0;
                string line = string.Empty;
                string ClientId = string.Empty;
                string BatchNo = string.Empty;

                Path.GetFullPath(NSDLSelectFile.PostedFile.FileName);
                // Format "N" gives 32 hex digits without hyphens, so uploads never overwrite one
                // another. The file gets no extension.
                FileName = Guid.NewGuid().ToString("N");
                #region Path of directory
                string servPath = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString()) + FileName;
                NSDLSelectFile.PostedFile.SaveAs(servPath);
                path = Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"].ToString(), FileName);
                File.Copy(servPath, path, true);
                #endregion

                #region Select Procedure with ParameterArray
                InputName[0] = "Module";
                InputName[1] = "FilePath";
                InputName[2] = "DpId";
                InputName[3] = "CompanyId";
                InputName[4] = "EnteredBy";
                InputName[5] = "EntryUserRole";
                InputName[6] = "TransactionDate";

                InputType[0] = "V";
                InputType[1] = "V";
                InputType[2] = "V";
                InputType[3] = "V";
                InputType[4] = "I";
                InputType[5] = "V";
                InputType[6] = "V";

                InputValue[0] = "InsertOfflineBatch";
                InputValue[1] = path.Trim();
                // If any of these session values is missing, ToString throws and the catch block
                // shows the error as an alert.
                InputValue[2] = Session["usersegid"].ToString();
                InputValue[3] = Session["LastCompany"].ToString();
                InputValue[4] = Session["userid"].ToString();
                InputValue[5] = "F";
                // dtexec is parsed with the current culture and always passed on day-first.
                InputValue[6] = (Convert.ToDateTime(dtexec.Value).ToString("dd/MM/yyyy"));
                #endregion

                StreamReader sr = new StreamReader(servPath);
                int i = 1;
                string executionDate = string.Empty;
                string headerDpId = string.Empty;
                DataTable alreadyImported = null;
                string[] ParaNames, ParaType, ParaValues;
                do
                {
                    line = sr.ReadLine();
                    if (i == 1)
                    {
                        // The depository id is characters 16 to 23 of the header line. A header
                        // shorter than 24 characters throws, and the catch reports it.
                        headerDpId = line.Substring(16, 8);// Check Program file Id
                        // Exact string comparison, with no trimming or case folding.
                        if (Session["usersegid"].ToString() != headerDpId)
                        {
                            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Sorry,You are not authorized to import this file');</script>");
                            sr.Close();
                            return;
                        }
                    }
                    else if (i == 2)
                    {
                        // Characters 98 to 101 are the year, 102 to 103 the month and 104 to 105
                        // the day. They are rejoined with hyphens as yyyy-MM-dd for the duplicate
                        // check.
                        executionDate = line.Substring(98, 4) + "-" + line.Substring(102, 2) + "-" + line.Substring(104, 2);
                        // Client id is characters 34 to 41 and batch number is characters 0 to 7
                        // of the second line.
                        ClientId = line.Substring(34, 8);
                        BatchNo = line.Substring(0, 8);

                        // Sized 10, but only slots 0 to 3 are set and the rest stay null.
                        ParaNames = new string[10];
                        ParaType = new string[10];
                        ParaValues = new string[10];
                        ParaNames[0] = "DpId";
                        ParaNames[1] = "ClientId";
                        ParaNames[2] = "BatchNo";
                        ParaNames[3] = "ExecutionDate";
                        ParaType[0] = "V";
                        ParaType[1] = "I";
                        ParaType[2] = "I";
                        ParaType[3] = "V";
                        ParaValues[0] = Session["usersegid"].ToString();
                        ParaValues[1] = ClientId;
                        ParaValues[2] = BatchNo;
                        ParaValues[3] = executionDate;
                        // Any row returned means this depository, client, batch and execution date
                        // were already imported. A one-line file never reaches this call, so
                        // alreadyImported stays null and the import goes ahead.
                        alreadyImported = SQLProcedures.SelectProcedureArr("check_NSDLOfflineBatch", ParaNames, ParaType, ParaValues);
                        // Stops after the second line. The remaining lines are read by the import
                        // procedure from path, not here.
                        break;
                    }
                    i++;
                }
                while (sr.Peek() != -1);
                sr.Close();
                if (alreadyImported != null && alreadyImported.Rows.Count > 0)
                {
                    this.Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('File Already Imported');</script>");
                    return;
                }
                // Insertedrecords comes back through ref from the output parameter
                // InsertedRecords. The returned table holds the rejected rows.
                DataTable dt = SQLProcedures.SelectProcedureArr("Import_NsdlOfflineBatch", InputName, "InsertedRecords", InputType, "I", InputValue, ref Insertedrecords);

                if (dt != null)
                {
                    // Kept in ViewState because btnExport_Click runs on a separate postback, and
                    // fields like dt do not survive between requests.
                    ViewState["Rejectedrecords"] = dt;
                    Rejectedrecords = dt.Rows.Count;
                    lblTotal.Visible = true;
                    lblRejected.Visible = true;
                    lblInserted.Visible = true;
                    lblInserted.Text = "No. of inserted records: " + Insertedrecords;
                    lblRejected.Text = "No. of rejected records: " + Rejectedrecords;
                    // Total is derived, not read from the file. For example, 45 inserted and 5
                    // rejected shows 50.
                    lblTotal.Text = "No. of total records: " + Convert.ToString(Insertedrecords + Rejectedrecords);
                }

                // Rejectedrecords stays 0 when dt is null, so the export section stays hidden.
                if (Rejectedrecords > 0)
                {
                    tabRejectExp.Visible = true;
                }
                // A file whose rows were all rejected gets no alert and only shows the counts.
                if (Insertedrecords > 0)
                {
                    this.Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Import Successfully');</script>");
                }
                // Both the web-folder file and the database-side copy are removed once the import
                // returns.
                if (File.Exists(servPath))
                {
                    File.Delete(servPath);
                }
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Selected File Cannot Be Blank!');</script>");
            }
        }
        catch (Exception ex)
        {
            // JavaScriptStringEncode escapes quotes and line breaks in the message so it cannot
            // end the alert string early.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScriptError", "<script language='javascript'>alert('Import failed: " + HttpUtility.JavaScriptStringEncode(ex.Message) + "');</script>");
        }
    }

    public void ClearArray()
    {
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);
    }
    protected void btnExport_Click(object sender, EventArgs e)
    {
        // Set only by a BtnSave_Click import that returned a table. Without one, the button does
        // nothing.
        if (ViewState["Rejectedrecords"] != null)
        {
            DataTable dt = (DataTable)ViewState["Rejectedrecords"];
            DataTable dtHeader = new DataTable();
            dtHeader.Columns.Add(new DataColumn("Header", typeof(string)));
            DataRow dr = dtHeader.NewRow();
            // The first header row is the session's depository id in brackets, and the second is a
            // title line.
            dr[0] = "[" + HttpContext.Current.Session["usersegid"] + "]";
            dtHeader.Rows.Add(dr);
            DataRow dr1 = dtHeader.NewRow();
            dr1[0] = "Rejected Records";
            dtHeader.Rows.Add(dr1);
            // Just to add Footer
            DataTable dtFooter = new DataTable();
            dtFooter.Columns.Add(new DataColumn("Footer", typeof(string)));
            DataRow dr3 = dtFooter.NewRow();
            dr3[0] = "* * *  End Records * * *   ";
            dtFooter.Rows.Add(dr3);
            // Hands the rejected rows, wrapped by the header and footer tables, to objExcel for
            // the download.
            objExcel.ExportToExcelforExcel(dt, "NSDL Rejected Records", "Rejected", dtHeader, dtFooter);
        }
    }
}
