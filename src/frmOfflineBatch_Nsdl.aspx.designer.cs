// The controls of management/frmOfflineBatch_Nsdl.aspx, declared for frmOfflineBatch_Nsdl.aspx.cs.
public partial class management_frmOfflineBatch_Nsdl
{
    protected System.Web.UI.WebControls.FileUpload NSDLSelectFile;
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit dtexec;
    protected System.Web.UI.WebControls.Button BtnSave;
    protected System.Web.UI.WebControls.Label lblTotal;
    protected System.Web.UI.WebControls.Label lblRejected;
    protected System.Web.UI.WebControls.Label lblInserted;
    protected System.Web.UI.HtmlControls.HtmlTable tabRejectExp;
}
