/*
 * Holds one pose row read by LINQtoCSV. Every column, including costs, level and the hidden flag,
 * arrives as a string that may be null when the cell is empty.
 */
using LINQtoCSV;

public class PoseRecord
{
    public PoseRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string PoseId { get; set; }
    [CsvColumn(CanBeNull = true)] public string BodyAnimationAssetId { get; set; }
    /// <summary>
    /// Both costs stay as text here, so a cell like "150" is not checked as a number at read time.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string GemCost { get; set; }
    [CsvColumn(CanBeNull = true)] public string CoinCost { get; set; }
    [CsvColumn(CanBeNull = true)] public string UnlockLevel { get; set; }
    [CsvColumn(CanBeNull = true)] public string Name { get; set; }
    [CsvColumn(CanBeNull = true)] public string IsHidden { get; set; }
    [CsvColumn(CanBeNull = true)] public string QuestEvent { get; set; }
    #endregion Extract Fields
}
