/*
 * Calls a scalar function in the dbo schema with string arguments bound as parameters, and writes
 * text to a file mapped from a site-relative virtual path.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Web;

public class GenericMethod
{
    /// <summary>Calls dbo.function with the '~'-separated arguments, as an int (0 for null).</summary>
    public int CallGeneric_ScalerFunction_Int(string function, string arguments)
    {
        // Each piece becomes one parameter, so "5~abc" gives "select dbo.f(@p0, @p1)". An empty
        // string still passes one empty argument, and the function name goes into the text
        // unchanged.
        string[] values = arguments.Split('~');
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        using (SqlCommand cmd = new SqlCommand("", con))
        {
            string list = "";
            for (int i = 0; i < values.Length; i++)
            {
                list += (i == 0 ? "" : ", ") + "@p" + i;
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            }
            cmd.CommandText = "select dbo." + function + "(" + list + ")";
            con.Open();
            object result = cmd.ExecuteScalar();
            return result == null || result == DBNull.Value ? 0 : Convert.ToInt32(result);
        }
    }

    /// <summary>Writes content to the file at the virtual path, creating its folder.</summary>
    public void WriteFile(string content, string path, bool append)
    {
        string file = HttpContext.Current.Server.MapPath(path);
        // CreateDirectory does nothing for a folder that exists. append false overwrites the file.
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        using (StreamWriter writer = new StreamWriter(file, append))
            writer.Write(content);
    }
}
