/*
 * Holds one style-group row for LINQtoCSV, with a title, a URL, four numbered country columns and
 * a browser setting, each kept as optional text.
 */
using LINQtoCSV;

public class StyleGroupsRecord
{
    public StyleGroupsRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string ID { get; set; }
    [CsvColumn(CanBeNull = true)] public string Title { get; set; }
    [CsvColumn(CanBeNull = true)] public string URL { get; set; }
    /// <summary>
    /// The four country columns are fixed slots, and any of them may be left empty and stay null.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string Country1 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Country2 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Country3 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Country4 { get; set; }
    [CsvColumn(CanBeNull = true)] public string GameBrowser { get; set; }
    #endregion Extract Fields
}
