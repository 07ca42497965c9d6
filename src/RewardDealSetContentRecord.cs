/*
 * Maps one reward-deal-set content row via LINQtoCSV. Every cell is kept as a nullable string
 * bound by its property name.
 */
using LINQtoCSV;

public class RewardDealSetContentRecord
{
    public RewardDealSetContentRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string RewardDealSetContentId { get; set; }
    /// <summary>
    /// This column holds the same kind of key as RewardDealSetRecord.RewardDealSetId, but no link
    /// between the two is checked here.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string RewardDealSetId { get; set; }
    [CsvColumn(CanBeNull = true)] public string ContentTypeName { get; set; }
    [CsvColumn(CanBeNull = true)] public string ContentId { get; set; }
    [CsvColumn(CanBeNull = true)] public string Quantity { get; set; }
    #endregion Extract Fields
}
