/*
 * Runs a stored procedure, or renders its call as T-SQL text, from parameter strings of the form
 * "name|type|size|value|direction". Both methods read the name and value fields, and running also
 * reads size and binds every parameter as an input NVarChar of that size.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// Stored procedure calls from "name|type|size|value|direction" strings.
/// </summary>
public class GenericStoreProcedure
{
    public enum ParamDBType { Varchar }

    public enum ParamType { Input }

    public DataSet Procedure_DataSet(string[] parameters, string procedure)
    {
        DataSet ds = new DataSet();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        using (SqlCommand cmd = new SqlCommand(procedure, con))
        {
            cmd.CommandType = CommandType.StoredProcedure;
            // A timeout of 0 removes the time limit.
            cmd.CommandTimeout = 0;
            foreach (string parameter in parameters)
            {
                string[] part = parameter.Split('|');
                // A string with fewer than four fields throws, and size must be an integer. For
                // example, "code|Varchar|10|A1|Input" binds @code as NVarChar(10) with value "A1".
                cmd.Parameters.Add("@" + part[0], SqlDbType.NVarChar, int.Parse(part[2])).Value = part[3];
            }
            new SqlDataAdapter(cmd).Fill(ds);
        }
        return ds;
    }

    /// <summary>The call as T-SQL text, for the debugging log.</summary>
    public string PrepareExecuteSpContent(string[] parameters, string procedure)
    {
        string text = "exec " + procedure;
        for (int i = 0; i < parameters.Length; i++)
        {
            string[] part = parameters[i].Split('|');
            // Quotes are doubled, so "nm|V|5|it's|I" for procedure p gives "exec p @nm='it''s'".
            text += (i == 0 ? " " : ", ") + "@" + part[0] + "='" + part[3].Replace("'", "''") + "'";
        }
        return text;
    }
}
