/*
 * Maps one slide background row via LINQtoCSV. Each cell is optional text, and one header is
 * renamed.
 */
using LINQtoCSV;

public class SlideBGRecord
{
    public SlideBGRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    /// <summary>
    /// The sheet's ID column fills SlideBGId through Name.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "ID")] public string SlideBGId { get; set; }
    [CsvColumn(CanBeNull = true)] public string DisplayName { get; set; }
    [CsvColumn(CanBeNull = true)] public string Level { get; set; }
    [CsvColumn(CanBeNull = true)] public string Path { get; set; }
    [CsvColumn(CanBeNull = true)] public string Gradient { get; set; }
    #endregion Extract Fields
}
