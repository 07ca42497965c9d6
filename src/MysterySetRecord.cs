/*
 * Describes one mystery-set row for LINQtoCSV. Times, duration, level, gem reward and weight all
 * stay as raw strings, so converting them to numbers or dates happens outside this class.
 */
using LINQtoCSV;

public class MysterySetRecord
{
    public MysterySetRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string MysterySetId { get; set; }
    [CsvColumn(CanBeNull = true)] public string DisplayName { get; set; }
    [CsvColumn(CanBeNull = true)] public string StartTime { get; set; }
    [CsvColumn(CanBeNull = true)] public string EndTime { get; set; }
    [CsvColumn(CanBeNull = true)] public string Duration { get; set; }
    [CsvColumn(CanBeNull = true)] public string RequiredQuestId { get; set; }
    [CsvColumn(CanBeNull = true)] public string UnlockLevel { get; set; }
    /// <summary>
    /// Name binds the sheet's RewardContentType header to this differently named property. If
    /// either side is renamed alone, the column no longer maps.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "RewardContentType")] public string RewardContentTypeName { get; set; }
    [CsvColumn(CanBeNull = true)] public string RewardContentId { get; set; }
    [CsvColumn(CanBeNull = true)] public string RewardGem { get; set; }
    [CsvColumn(CanBeNull = true)] public string Weight { get; set; }
    #endregion Extract Fields
}
