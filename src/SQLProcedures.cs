/*
 * Runs stored procedures whose parameters come as three parallel arrays. Command builds the
 * command on a new, unopened connection from the DBConnectionDefault setting. Fill lets the
 * adapter open that connection and then disposes it. The public methods return every result set,
 * the first one, or the first one plus an int output value.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// Stored procedure calls from parallel arrays of names, types ("V", "I", "D") and values, read up
/// to the first null name.
/// </summary>
public static class SQLProcedures
{
    static SqlCommand Command(string procedure, string[] names, string[] types, string[] values)
    {
        SqlCommand cmd = new SqlCommand(procedure, new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]));
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.CommandTimeout = 0;
        // types and values must be at least as long as the names read. Trailing null names let
        // callers pass oversized arrays.
        for (int i = 0; i < names.Length && names[i] != null; i++)
        {
            // A null "I" value becomes 0 through Convert.ToInt32, while "" or a non-number throws.
            // Any type besides "I" and "D" binds as NVarChar, with null sent as DBNull.
            if (types[i] == "I")
                cmd.Parameters.Add("@" + names[i], SqlDbType.Int).Value = Convert.ToInt32(values[i]);
            else if (types[i] == "D")
                cmd.Parameters.Add("@" + names[i], SqlDbType.DateTime).Value = Convert.ToDateTime(values[i]);
            else
                cmd.Parameters.Add("@" + names[i], SqlDbType.NVarChar).Value = (object)values[i] ?? DBNull.Value;
        }
        return cmd;
    }

    static DataSet Fill(SqlCommand cmd)
    {
        DataSet ds = new DataSet();
        using (cmd.Connection)
        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            da.Fill(ds);
        return ds;
    }

    public static DataSet SelectProcedureArrDS(string procedure, string[] names, string[] types, string[] values)
    {
        return Fill(Command(procedure, names, types, values));
    }

    public static DataTable SelectProcedureArr(string procedure, string[] names, string[] types, string[] values)
    {
        DataSet ds = SelectProcedureArrDS(procedure, names, types, values);
        // A procedure with no result set gives null, not an empty table.
        return ds.Tables.Count > 0 ? ds.Tables[0] : null;
    }

    /// <summary>The same, with one output parameter of type "I" given back in outValue.</summary>
    public static DataTable SelectProcedureArr(string procedure, string[] names, string outName, string[] types, string outType, string[] values, ref int outValue)
    {
        SqlCommand cmd = Command(procedure, names, types, values);
        SqlParameter output = cmd.Parameters.Add("@" + outName, SqlDbType.Int);
        output.Direction = ParameterDirection.Output;
        DataSet ds = Fill(cmd);
        // The output is read after Fill has closed its reader, when SqlClient has set it. A DBNull
        // output becomes 0.
        outValue = output.Value == DBNull.Value ? 0 : Convert.ToInt32(output.Value);
        return ds.Tables.Count > 0 ? ds.Tables[0] : null;
    }
}
