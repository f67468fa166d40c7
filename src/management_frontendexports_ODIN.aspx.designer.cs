// The controls of management/frontendexports_ODIN.aspx, declared for management_frontendexports_ODIN.aspx.cs.
public partial class management_frontendexports_ODIN
{
    protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel GnrcCallBackPanel;
    protected System.Web.UI.WebControls.DropDownList DDLformat;
    protected System.Web.UI.WebControls.DropDownList DDLexport;
    protected System.Web.UI.WebControls.DropDownList ddlGroup;
    protected System.Web.UI.WebControls.DropDownList ddlgrouptype;
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit dtdate;
    protected System.Web.UI.WebControls.RadioButton rdbSegmentAll;
    protected System.Web.UI.WebControls.RadioButton rdbClientALL;
    protected System.Web.UI.WebControls.RadioButton rdbClientSelected;
    protected System.Web.UI.WebControls.RadioButton radPOAClient;
    protected System.Web.UI.WebControls.RadioButton rdbranchAll;
    protected System.Web.UI.WebControls.RadioButton rdddlgrouptypeAll;
    protected System.Web.UI.WebControls.HiddenField HiddenField_Segment;
    protected System.Web.UI.WebControls.HiddenField HiddenField_Client;
    protected System.Web.UI.WebControls.HiddenField HiddenField_Group;
    protected System.Web.UI.WebControls.HiddenField HiddenField_Branch;
    protected System.Web.UI.WebControls.HiddenField HiddenField_BranchGroup;
    protected System.Web.UI.WebControls.HiddenField HiddenField_WhichTAWType;
}
