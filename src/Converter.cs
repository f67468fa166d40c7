public class Converter
{
    /// <summary>The display format of a date ("Date") or of a date with its time.</summary>
    public string GetDateFormat(string kind)
    {
        return kind == "Date" ? "dd-MM-yyyy" : "dd-MM-yyyy HH:mm";
    }
}
