/*
 * Builds an HTML table in memory and sends it as an .xls attachment on the current HTTP response,
 * replacing anything already buffered. Header and footer rows span every column and show only
 * their first field, with headers in bold. All text is HTML-encoded.
 */
using System.Data;
using System.Text;
using System.Web;

public class ExcelFile
{
    /// <summary>
    /// Sends header rows, the table with its column names, and footer rows as an Excel download
    /// (an HTML table, which Excel opens), and ends the response.
    /// </summary>
    public void ExportToExcelforExcel(DataTable table, string fileName, string sheetName, DataTable header, DataTable footer)
    {
        StringBuilder html = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>" + HttpUtility.HtmlEncode(sheetName) + "</title></head><body><table border=\"1\">");
        foreach (DataRow row in header.Rows)
            html.Append("<tr><td colspan=\"" + table.Columns.Count + "\"><b>" + HttpUtility.HtmlEncode(row[0].ToString()) + "</b></td></tr>");
        html.Append("<tr>");
        foreach (DataColumn column in table.Columns)
            html.Append("<th>" + HttpUtility.HtmlEncode(column.ColumnName) + "</th>");
        html.Append("</tr>");
        foreach (DataRow row in table.Rows)
        {
            html.Append("<tr>");
            foreach (object value in row.ItemArray)
                html.Append("<td>" + HttpUtility.HtmlEncode(value.ToString()) + "</td>");
            html.Append("</tr>");
        }
        foreach (DataRow row in footer.Rows)
            html.Append("<tr><td colspan=\"" + table.Columns.Count + "\">" + HttpUtility.HtmlEncode(row[0].ToString()) + "</td></tr>");
        html.Append("</table></body></html>");
        HttpResponse response = HttpContext.Current.Response;
        response.Clear();
        response.ContentType = "application/vnd.ms-excel";
        // Spaces become underscores and .xls is appended, so "Trade List" downloads as
        // Trade_List.xls.
        response.AddHeader("Content-Disposition", "attachment;filename=" + fileName.Replace(" ", "_") + ".xls");
        response.Write(html.ToString());
        response.End();
    }
}
