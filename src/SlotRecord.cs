/*
 * Holds one slot row read by LINQtoCSV, with the level and both unlock costs kept as nullable
 * text.
 */
using LINQtoCSV;

public class SlotRecord
{
    public SlotRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string SlotId { get; set; }
    [CsvColumn(CanBeNull = true)] public string BoutiqueId { get; set; }
    [CsvColumn(CanBeNull = true)] public string UnlockLevel { get; set; }
    /// <summary>
    /// Coin and gem unlock costs are separate columns, and either may be empty, which leaves it
    /// null.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string SlotUnlockCoinCost { get; set; }
    [CsvColumn(CanBeNull = true)] public string SlotUnlockGemCost { get; set; }
    #endregion Extract Fields
}
