/*
 * Builds SQL by joining caller-supplied table, field, condition and value text and runs it on the
 * connection string fixed at construction. Reads return a DataTable through GetDataTable(string),
 * and writes go through the private Execute and return the affected row count. Each call opens and
 * disposes its own connection, so no connection outlives a call.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;

/// <summary>
/// The pages' data access: SQL built from table, field and condition text, run through SqlClient.
/// </summary>
public class DBEngine
{
    readonly string connectionString;

    public DBEngine(string connectionString)
    {
        // A null or empty argument falls back to the DBConnectionDefault app setting.
        this.connectionString = string.IsNullOrEmpty(connectionString) ? ConfigurationManager.AppSettings["DBConnectionDefault"] : connectionString;
    }

    public DataTable GetDataTable(string sql)
    {
        DataTable dt = new DataTable();
        using (SqlConnection con = new SqlConnection(connectionString))
        using (SqlDataAdapter da = new SqlDataAdapter(sql, con))
            da.Fill(dt);
        return dt;
    }

    public DataTable GetDataTable(string table, string fields, string where)
    {
        // The where clause is added only when where is non-empty, so null or "" selects every row.
        // For example, ("t", "a,b", "x=1") gives "select a,b from t where x=1".
        return GetDataTable("select " + fields + " from " + table + (string.IsNullOrEmpty(where) ? "" : " where " + where));
    }

    /// <summary>The first count fields of each matching row; one row holding "n" when none match.</summary>
    public string[,] GetFieldValue(string table, string fields, string where, int count)
    {
        DataTable dt = GetDataTable(table, fields, where);
        if (dt.Rows.Count == 0) return new string[,] { { "n" } };
        string[,] values = new string[dt.Rows.Count, count];
        for (int i = 0; i < dt.Rows.Count; i++)
            for (int j = 0; j < count; j++)
                values[i, j] = Convert.ToString(dt.Rows[i][j]);
        return values;
    }

    public DateTime GetDate()
    {
        return Convert.ToDateTime(GetDataTable("select getdate()").Rows[0][0]);
    }

    int Execute(string sql)
    {
        using (SqlConnection con = new SqlConnection(connectionString))
        using (SqlCommand cmd = new SqlCommand(sql, con))
        {
            con.Open();
            return cmd.ExecuteNonQuery();
        }
    }

    public int SetFieldValue(string table, string values, string where)
    {
        // Unlike GetDataTable, where is always appended here, as it is in
        // InsertDataFromAnotherTable. values is a set list such as "a=1, b='x'".
        return Execute("update " + table + " set " + values + " where " + where);
    }

    public int InsertDataFromAnotherTable(string target, string source, string fields, string where)
    {
        return Execute("insert into " + target + " select " + fields + " from " + source + " where " + where);
    }

    public int InsurtFieldValue(string table, string fields, string values)
    {
        // fields and values are matching comma lists, so ("t", "a,b", "1,'x'") gives "insert into
        // t(a,b) values(1,'x')".
        return Execute("insert into " + table + "(" + fields + ") values(" + values + ")");
    }

    /// <summary>
    /// Ends the request with "no access" unless tbl_trans_PageAccess lists the page for the
    /// signed-in user; with nobody signed in the page runs, so that it can sign the user off.
    /// </summary>
    public void Call_CheckPageaccessebility(string url)
    {
        HttpContext context = HttpContext.Current;
        if (context.Session["userid"] == null) return;
        using (SqlConnection con = new SqlConnection(connectionString))
        using (SqlCommand cmd = new SqlCommand("select count(*) from tbl_trans_PageAccess where pa_userid=@user and lower(pa_page)=lower(@page)", con))
        {
            cmd.Parameters.AddWithValue("@user", context.Session["userid"].ToString());
            // new Uri needs an absolute URL. Only the last path segment is compared, ignoring case
            // and the query string, so a request for /management/stt.aspx?x=1 checks stt.aspx.
            cmd.Parameters.AddWithValue("@page", Path.GetFileName(new Uri(url).AbsolutePath));
            con.Open();
            if (Convert.ToInt32(cmd.ExecuteScalar()) > 0) return;
        }
        context.Response.Clear();
        context.Response.Write("no access");
        context.Response.End();
    }
}
