// The controls of management/stt.aspx, declared for the code-behind in stt.aspx.cs.
public partial class management_stt
{
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlcmpname;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlsegment;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlauction;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlcharge;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlrmainacc;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlunracc;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox ddlproacc;
    protected System.Web.UI.WebControls.DropDownList ddlbasis;
    protected System.Web.UI.WebControls.DropDownList ddlfinalbasis;
    protected System.Web.UI.WebControls.DropDownList ddlbasis_othr;
    protected System.Web.UI.WebControls.DropDownList ddlfinalbasis_othr;
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit Dateedit;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtdelpurchase;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtdelsale;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtsoff;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtdelpurchaseETF;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtdelsaleETF;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtsoffETF;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtfpurchase;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtfsale;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtfexpiry;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtopurchase;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtosale;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtfsrate;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtfpurchase_othr;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtfsale_othr;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtfexpiry_othr;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtopurchase_othr;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtosale_othr;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox txtfsrate_othr;
    protected System.Web.UI.WebControls.TextBox txtGroup;
    protected System.Web.UI.WebControls.TextBox txtGroup_hidden;
    protected System.Web.UI.WebControls.Button btnSave;
}
