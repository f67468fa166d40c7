/*
 * Imports an uploaded file by passing it to the Update_BSE_Scrips stored procedure with module
 * BSE_VAR. BtnSave_Click saves the upload under a random name, copies it to a second configured
 * folder, and passes that copy's path through GenericStoreProcedure. The first cell of the first
 * result table is shown in an alert, and rows of the second table are bound to GvMissingProducts.
 * When the upload has content and no step throws, both saved copies are deleted after the call.
 * Page_PreInit checks page access before the page loads.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.IO;
using System.Data.SqlClient;
using DevExpress.Web.ASPxGridView;

public class management_UpdateBseSymbol : System.Web.UI.Page
{
    protected FileUpload OFDSelectFile;
    protected Button BtnSave;
    protected ASPxGridView GvMissingProducts;
    protected Panel Panelmain;
    protected HtmlForm form1;

    /// <summary>
    /// Starts with an empty connection string for the access check. BtnSave_Click replaces it with
    /// one on DBConnectionDefault before calling GetDate.
    /// </summary>
    private DBEngine oDBEngine = new DBEngine(string.Empty);
    private GenericStoreProcedure oGenericStoreProcedure;
    private GenericMethod oGenericMethod;

    protected void Page_PreInit(object sender, EventArgs e)
    {
        // The page access check runs on every request, postbacks included.
        string pageUrl = System.Web.HttpContext.Current.Request.Url.ToString();
        oDBEngine.Call_CheckPageaccessebility(pageUrl);
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        if (HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }
        // Registered on every request, postbacks included.
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "PageLoad", "<script>PageLoad();</script>");
    }
    protected void BtnSave_Click(object sender, EventArgs e)
    {
        string FilesPath = string.Empty;

        oGenericMethod = new GenericMethod();
        oGenericStoreProcedure = new GenericStoreProcedure();
        try
        {
            // Throws on an upload with no file chosen (an empty name), which the catch reports.
            Path.GetFullPath(OFDSelectFile.PostedFile.FileName);

            // The "N" format gives 32 hex digits with no dashes. The saved file gets no extension,
            // and each upload gets a new name.
            string fileName = Guid.NewGuid().ToString("N");

            // The SaveCSV value is joined by plain concatenation, so it has to end with a path
            // separator. SaveCSVsql below goes through Path.Combine, which adds the separator.
            FilesPath = Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["SaveCSV"].ToString() + fileName);

            OFDSelectFile.PostedFile.SaveAs(FilesPath);

            string sqlCopyPath = Path.Combine(System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"], fileName);

            string[] parameters = new string[3];

            // The copy overwrites any file already at that path.
            File.Copy(FilesPath, sqlCopyPath, true);                        

            // HasFile is false for a zero-length upload, which skips the import.
            if (OFDSelectFile.HasFile == true)
            {
                oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
                oGenericStoreProcedure = new GenericStoreProcedure();
                oGenericMethod = new GenericMethod();
                if (Session["userid"] != null)
                {
                    // Each parameter is one string of the form "name|db
                    // type|size|value|direction", e.g. Module, Varchar, 100, BSE_VAR, Input.
                    parameters[0] = "Module|" + GenericStoreProcedure.ParamDBType.Varchar + "|100|BSE_VAR|" + GenericStoreProcedure.ParamType.Input;
                    parameters[1] = "FilePath|" + GenericStoreProcedure.ParamDBType.Varchar + "|250|" + sqlCopyPath.Trim() + "|" + GenericStoreProcedure.ParamType.Input;
                    parameters[2] = "ModifyUser|" + GenericStoreProcedure.ParamDBType.Varchar + "|50|" + Session["userid"].ToString() + "|" + GenericStoreProcedure.ParamType.Input;
                    DataSet ds;
                    string timeStamp;
                    string debugFilePath;
                    ds = oGenericStoreProcedure.Procedure_DataSet(parameters, "Update_BSE_Scrips");
                    ViewState["dataset"] = ds;

                    // When the global setting GS_DEBUGSTATE for the user's segment returns 1, the
                    // exec text of the call is written to a file stamped yyyyMMddHHmmss from the
                    // database clock.
                    if (oGenericMethod.CallGeneric_ScalerFunction_Int("GetGlobalSettingsValue", Session["UserSegID"].ToString() + "~GS_DEBUGSTATE") == 1)
                    {
                        timeStamp = oDBEngine.GetDate().ToString("yyyyMMddHHmmss");
                        debugFilePath = "../ExportFiles/ServerDebugging/Import_BerkeleyTrades" + timeStamp + ".txt";
                        oGenericMethod.WriteFile(oGenericStoreProcedure.PrepareExecuteSpContent(parameters, "Update_BSE_Scrips"), debugFilePath, false);
                    }
                    if (ds.Tables.Count > 0)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // The first cell of table 0 is shown to the user as the procedure's
                            // message.
                            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript14", "<script language='javascript'>alert('" + ds.Tables[0].Rows[0][0].ToString() + "');</script>");
                        }
                        // Rows in the second table are bound to the grid, and HideShowGrid('1') is
                        // registered to show it.
                        if (ds.Tables[1].Rows.Count > 0)
                        {
                            GvMissingProducts.DataSource = ds.Tables[1] ;
                            GvMissingProducts.DataBind();
                            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript17", "<script language='javascript'>HideShowGrid('1');</script>");
                        }
                    
                    }
                }
                if(System.IO.File.Exists(FilesPath))
                {
                    System.IO.File.Delete(FilesPath);
                }
                if (System.IO.File.Exists(sqlCopyPath))
                {
                    System.IO.File.Delete(sqlCopyPath);
                }
            }
        }
        catch (Exception ex)
        {
            // The message is JavaScript-encoded so that quotes in it don't end the alert's string
            // literal.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScriptError", "<script language='javascript'>alert('Import failed: " + HttpUtility.JavaScriptStringEncode(ex.Message) + "');</script>");
        }
    }   

}
