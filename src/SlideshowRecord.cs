/*
 * Describes one slideshow row for LINQtoCSV. The row has a prompt group and three numbered groups
 * of speaker, content, face, body and background, each cell kept as optional text. Rows share a
 * SlideshowTag and carry an Order value, but grouping and sorting them happen outside this record.
 */
using LINQtoCSV;

public class SlideshowRecord
{
    public SlideshowRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string SlideshowTag { get; set; }
    /// <summary>
    /// Order is a string, so an ordinal sort puts "10" before "2". It needs converting to a number
    /// before sorting when there are ten or more steps.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string Order { get; set; }
    [CsvColumn(CanBeNull = true)] public string PromptContent { get; set; }
    [CsvColumn(CanBeNull = true)] public string PromptFace { get; set; }
    [CsvColumn(CanBeNull = true)] public string PromptBody { get; set; }
    /// <summary>
    /// The three groups are fixed numbered columns; a group left blank in the sheet stays null.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string Speaker1 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Content1 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Face1 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Body1 { get; set; }
    [CsvColumn(CanBeNull = true)] public string BG1 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Speaker2 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Content2 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Face2 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Body2 { get; set; }
    [CsvColumn(CanBeNull = true)] public string BG2 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Speaker3 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Content3 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Face3 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Body3 { get; set; }
    [CsvColumn(CanBeNull = true)] public string BG3 { get; set; }
    #endregion Extract Fields
}
