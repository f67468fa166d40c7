<%@ WebHandler Language="C#" Class="CallAjax" %>
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

/// <summary>
/// The answer behind CallAjax(this,'GroupHrchyCH',event): the charge groups of type 2 whose name
/// or code begins with q, regardless of case, one "Name[Code]~Code" a line.
/// </summary>
public class CallAjax : IHttpHandler, System.Web.SessionState.IRequiresSessionState
{
    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext context)
    {
        context.Response.ContentType = "text/plain";
        if (context.Session["userid"] == null || context.Request.QueryString["key"] != "GroupHrchyCH") return;
        using (SqlConnection con = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]))
        using (SqlCommand cmd = new SqlCommand("select (isnull(ChargeGroup_Name,''))+'[' + ChargeGroup_Code+']' as d, ChargeGroup_Code from Master_ChargeGroup"
            + " where ChargeGroup_Type='2' and (upper(ChargeGroup_Name) like upper(@q) or upper(ChargeGroup_Code) like upper(@q)) order by ChargeGroup_Name", con))
        {
            cmd.Parameters.AddWithValue("@q", (context.Request.QueryString["q"] ?? "") + "%");
            con.Open();
            using (SqlDataReader r = cmd.ExecuteReader())
                while (r.Read()) context.Response.Write(r.GetString(0) + "~" + r.GetString(1) + "\n");
        }
    }
}
