/*
 * Describes one reward-deal-set row for LINQtoCSV. Its order and gem reward stay as text, so
 * sorting by order compares strings unless the values are converted first.
 */
using LINQtoCSV;

public class RewardDealSetRecord
{
    public RewardDealSetRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string RewardDealSetId { get; set; }
    [CsvColumn(CanBeNull = true)] public string DisplayName { get; set; }
    [CsvColumn(CanBeNull = true)] public string RewardDealSetOrder { get; set; }
    [CsvColumn(CanBeNull = true)] public string RewardGem { get; set; }
    #endregion Extract Fields
}
