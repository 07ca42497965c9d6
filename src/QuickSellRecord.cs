/*
 * Holds one quick-sell row from a CSV sheet through LINQtoCSV. Each of its columns is optional
 * text matched by its property name.
 */
using LINQtoCSV;

public class QuickSellRecord
{
    public QuickSellRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string QuickSellId { get; set; }
    [CsvColumn(CanBeNull = true)] public string EstimateSoldOutTime { get; set; }
    [CsvColumn(CanBeNull = true)] public string RequiredGem { get; set; }
    #endregion Extract Fields
}
