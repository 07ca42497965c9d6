/*
 * Holds one rush-slot row read by LINQtoCSV, with time and gem cost as unparsed strings.
 */
using LINQtoCSV;

public class RushSlotRecord
{
    public RushSlotRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string RushSlotId { get; set; }
    [CsvColumn(CanBeNull = true)] public string Time { get; set; }
    [CsvColumn(CanBeNull = true)] public string RequiredGem { get; set; }
    #endregion Extract Fields
}
