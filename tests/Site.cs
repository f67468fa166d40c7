/*
 * Drives the running web site over HTTP the way a browser would, and reads its PostgreSQL database
 * directly. One cookie container carries the session from the sign-in posted in the constructor
 * into every later request. Each Get, Post or Upload records the path that answered in page and
 * the body in Html. Post, Callback and Upload rebuild the form from that Html and send it back to
 * that path, so each call continues from the last page read. Rows, Scalar and Sql open a separate
 * connection on each call. Parallel tests are off, so tests run one at a time against the rows
 * they delete and insert.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Npgsql;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A browser on the running site: signs in through the stand-in, opens pages, posts their forms
/// back with their fields as a browser sends them, and runs client callbacks; reads PostgreSQL.
/// </summary>
public class Site
{
    static readonly string Root = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("WEB_PORT") ?? "8080");
    /// <summary>
    /// The appended search path makes unqualified table names in the tests' SQL resolve in the dbo
    /// schema.
    /// </summary>
    static readonly string Pg = (Environment.GetEnvironmentVariable("PG_CONNECTION")
        ?? "Host=127.0.0.1;Port=5432;Username=backoffice;Password=backoffice;Database=backoffice") + ";Search Path=dbo";
    /// <summary>The site's folder: the repository's root.</summary>
    public static readonly string Folder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    /// <summary>
    /// Every request blocks on .Result, and the shared cookie container keeps the signed-in session
    /// for the lifetime of this object.
    /// </summary>
    readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromSeconds(60) };
    /// <summary>
    /// This holds the path and query that the next post goes to, so forms are always posted back to
    /// the page they came from.
    /// </summary>
    string page;
    public string Html;
    public HttpResponseMessage Response;

    /// <summary>Signs in with the stand-in's defaults, overridden by "key=value" pairs.</summary>
    public Site(params string[] session)
    {
        var fields = new Dictionary<string, string> { ["userid"] = "1", ["usersegid"] = "1", ["LastCompany"] = "COR0000001",
            ["userlastsegment"] = "1", ["ExchangeSegmentID"] = "1", ["LastFinYear"] = "2026-2027", ["userbranchHierarchy"] = "1,2" };
        // The key is the text before the first '=' and the value is everything after it, so
        // "a=b=c" sets a to "b=c".
        foreach (var pair in session) fields[pair.Split('=')[0]] = pair.Substring(pair.IndexOf('=') + 1);
        // The sign-in page is loaded first so that the post below sends that page's own form
        // fields together with the session values.
        Get("/stubs/login.aspx");
        Post(fields, "signin");
    }

    public string Get(string path)
    {
        page = path;
        return Read(http.GetAsync(Root + path).Result);
    }

    string Read(HttpResponseMessage response)
    {
        Response = response;
        // This is taken from the request that actually answered, so when a response was reached
        // through redirects, later posts go to the final page.
        page = response.RequestMessage.RequestUri.PathAndQuery;
        return Html = response.Content.ReadAsStringAsync().Result;
    }

    /// <summary>The fields the page's form sends: hidden and text inputs, checked boxes, enabled selects.</summary>
    public Dictionary<string, string> Form()
    {
        var fields = new Dictionary<string, string>();
        // Tags are found with regular expressions, so only attributes written as name="value" are
        // seen.
        foreach (Match m in Regex.Matches(Html, "<input[^>]*>"))
        {
            string name = Attr(m.Value, "name"), type = Attr(m.Value, "type") ?? "text";
            // An input with no type counts as text, and buttons are skipped because Fields adds
            // only the clicked button.
            if (name == null || m.Value.Contains("disabled=") || type == "submit" || type == "file" || type == "button") continue;
            // As in a browser, unchecked boxes and radios send nothing.
            if ((type == "checkbox" || type == "radio") && !m.Value.Contains("checked=")) continue;
            // A checked box without a value sends "on", and when a name repeats, the later input
            // wins.
            fields[name] = Attr(m.Value, "value") ?? (type == "radio" || type == "checkbox" ? "on" : "");
        }
        // Singleline lets .*? span line breaks, and the lazy match stops at the first closing tag.
        foreach (Match m in Regex.Matches(Html, "(<select[^>]*>)(.*?)</select>", RegexOptions.Singleline))
        {
            if (m.Groups[1].Value.Contains("disabled=") || Attr(m.Groups[1].Value, "name") == null) continue;
            var options = Regex.Matches(m.Groups[2].Value, "<option[^>]*>");
            // When no option is marked selected, the first option is used, which is what a browser
            // shows.
            var chosen = options.FirstOrDefault(o => o.Value.Contains("selected=")) ?? options.FirstOrDefault();
            if (chosen != null) fields[Attr(m.Groups[1].Value, "name")] = Attr(chosen.Value, "value");
        }
        return fields;
    }

    public static string Attr(string tag, string name)
    {
        // A leading whitespace is required, so Attr on a data-name attribute does not match
        // "name". The value is HTML-decoded, so &amp; comes back as &.
        var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
        return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
    }

    Dictionary<string, string> Fields(Dictionary<string, string> changes, string button)
    {
        var fields = Form();
        // Caller changes overwrite the page's values, and any names not on the page are added.
        foreach (var c in changes) fields[c.Key] = c.Value;
        // The clicked button is sent under its name with an arbitrary value.
        if (button != null) fields[button] = "x";
        return fields;
    }

    /// <summary>Posts the page back with its form's fields, the changes, and the button clicked.</summary>
    public string Post(Dictionary<string, string> changes, string button = null)
    {
        return Read(http.PostAsync(Root + page, new FormUrlEncodedContent(Fields(changes, button))).Result);
    }

    /// <summary>A client callback to target with param, as WebForm_DoCallback sends it; the answer after "0|".</summary>
    public string Callback(string target, string param, Dictionary<string, string> changes = null)
    {
        var fields = Fields(changes ?? new Dictionary<string, string>(), null);
        fields["__CALLBACKID"] = target;
        fields["__CALLBACKPARAM"] = param;
        string answer = http.PostAsync(Root + page, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        // A callback answer such as "0|Segment~Y" passes this check and comes back as "Segment~Y".
        Assert.StartsWith("0|", answer);
        return answer.Substring(2);
    }

    /// <summary>Posts the form as multipart, with the file in fileField (none when content is null).</summary>
    public string Upload(string fileField, string content, Dictionary<string, string> changes, string button)
    {
        var body = new MultipartFormDataContent();
        foreach (var f in Fields(changes, button)) body.Add(new StringContent(f.Value), f.Key);
        // The file text is sent as ASCII bytes, and null content sends an empty body.
        var file = new ByteArrayContent(System.Text.Encoding.ASCII.GetBytes(content ?? ""));
        file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        // A null content gets an empty quoted filename, which is how a form without a chosen file
        // is posted.
        file.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + fileField + "\"", FileName = content == null ? "\"\"" : "upload.txt" };
        body.Add(file);
        return Read(http.PostAsync(Root + page, body).Result);
    }

    /// <summary>
    /// When the header's filename cannot be parsed, the raw Content-Disposition value is returned
    /// instead, and GetValues throws if that header is absent.
    /// </summary>
    public string DownloadName => Response.Content.Headers.ContentDisposition?.FileName ?? Response.Content.Headers.GetValues("Content-Disposition").First();

    public static List<object[]> Rows(string sql, params object[] args)
    {
        using var db = new NpgsqlConnection(Pg);
        db.Open();
        using var cmd = new NpgsqlCommand(sql, db);
        // The unnamed parameters bind in order to $1, $2 and so on in the SQL.
        foreach (var a in args) cmd.Parameters.Add(new NpgsqlParameter { Value = a });
        using var r = cmd.ExecuteReader();
        var rows = new List<object[]>();
        while (r.Read())
        {
            var row = new object[r.FieldCount];
            // Database NULLs arrive in the row as DBNull.Value.
            r.GetValues(row);
            rows.Add(row);
        }
        return rows;
    }

    /// <summary>
    /// This returns null when the query gives no rows.
    /// </summary>
    public static object Scalar(string sql, params object[] args) => Rows(sql, args).FirstOrDefault()?[0];

    /// <summary>
    /// Sql runs statements for their effect, including several statements separated by semicolons,
    /// and discards any rows they return.
    /// </summary>
    public static void Sql(string sql, params object[] args) => Rows(sql, args);
}
