/*
 * Describes one special-deal row loaded through LINQtoCSV. Identifiers, trigger, seasonal window
 * and price columns all arrive as optional strings bound by their property names, so nothing is
 * parsed or range-checked while reading.
 */
using System;
using LINQtoCSV;

public class SpecialDealRecord
{
    public SpecialDealRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string DealID { get; set; }
    [CsvColumn(CanBeNull = true)] public string DealName { get; set; }
    [CsvColumn(CanBeNull = true)] public string SKU { get; set; }
    [CsvColumn(CanBeNull = true)] public string Type { get; set; }
    [CsvColumn(CanBeNull = true)] public string MinBundleLevel { get; set; }
    [CsvColumn(CanBeNull = true)] public string TriggerQuestId { get; set; }
    /// <summary>
    /// The seasonal start and end cells stay as text, so no date format is checked while reading.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string SeasonalStartDateTime { get; set; }
    [CsvColumn(CanBeNull = true)] public string SeasonalEndDateTime { get; set; }
    [CsvColumn(CanBeNull = true)] public string SeasonalMinLevelShow { get; set; }
    [CsvColumn(CanBeNull = true)] public string T { get; set; }
    [CsvColumn(CanBeNull = true)] public string P { get; set; }
    [CsvColumn(CanBeNull = true)] public string N { get; set; }
    [CsvColumn(CanBeNull = true)] public string M { get; set; }
    /// <summary>
    /// The coin, gem, USD and VIP point values are all strings here, so an empty price cell gives
    /// null, not zero.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string Coins { get; set; }
    [CsvColumn(CanBeNull = true)] public string Gems { get; set; }
    [CsvColumn(CanBeNull = true)] public string USD { get; set; }
    [CsvColumn(CanBeNull = true)] public string VipPoint { get; set; }
    #endregion Extract Fields
}
