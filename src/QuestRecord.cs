/*
 * Describes one quest row read by LINQtoCSV, covering requirements, prerequisite and task slots,
 * rewards, dialog links, timing and shopper settings. Every field is a nullable string with no
 * conversion. Most headers bind by property name; the two shopper id columns are renamed with
 * Name. Any rule tying these columns together, such as level ranges or prerequisite order, is not
 * enforced in this class.
 */
using LINQtoCSV;

public class QuestRecord
{
    public QuestRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string QuestId { get; set; }
    [CsvColumn(CanBeNull = true)] public string QuestCode { get; set; }
    [CsvColumn(CanBeNull = true)] public string RequiredLevel { get; set; }
    [CsvColumn(CanBeNull = true)] public string MinVipLevel { get; set; }
    [CsvColumn(CanBeNull = true)] public string MaxVipLevel { get; set; }
    [CsvColumn(CanBeNull = true)] public string MinDays { get; set; }
    [CsvColumn(CanBeNull = true)] public string MaxDays { get; set; }
    /// <summary>
    /// The header is matched against the property name exactly as it is written here, so this
    /// spelling of PrerequistieQuest must stay the same in both the sheet and the code.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string PrerequistieQuest1 { get; set; }
    [CsvColumn(CanBeNull = true)] public string PrerequistieQuest2 { get; set; }
    [CsvColumn(CanBeNull = true)] public string PrerequistieQuest3 { get; set; }
    /// <summary>
    /// There are exactly three task slots and three prerequisite slots, and any of them may be
    /// empty and left null.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string Task1 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Task2 { get; set; }
    [CsvColumn(CanBeNull = true)] public string Task3 { get; set; }
    /// <summary>
    /// The four reward amounts arrive as text, so an empty cell yields null rather than zero.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string RewardGem { get; set; }
    [CsvColumn(CanBeNull = true)] public string RewardCoin { get; set; }
    [CsvColumn(CanBeNull = true)] public string RewardTickets { get; set; }
    [CsvColumn(CanBeNull = true)] public string RewardXP { get; set; }
    [CsvColumn(CanBeNull = true)] public string UnlockType { get; set; }
    [CsvColumn(CanBeNull = true)] public string UnlockID { get; set; }
    [CsvColumn(CanBeNull = true)] public string QuestOwner { get; set; }
    [CsvColumn(CanBeNull = true)] public string QuestTitle { get; set; }
    [CsvColumn(CanBeNull = true)] public string QuestDescription { get; set; }
    [CsvColumn(CanBeNull = true)] public string Hashtag { get; set; }
    [CsvColumn(CanBeNull = true)] public string OpenDialogSlideshowId { get; set; }
    [CsvColumn(CanBeNull = true)] public string CloseDialogSlideshowId { get; set; }
    [CsvColumn(CanBeNull = true)] public string BoutiqueId { get; set; }
    /// <summary>
    /// Start, end and duration stay unparsed, and no time format is checked while reading.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string StartTime { get; set; }
    [CsvColumn(CanBeNull = true)] public string EndTime { get; set; }
    [CsvColumn(CanBeNull = true)] public string ShowRewardItem { get; set; }
    [CsvColumn(CanBeNull = true)] public string Duration { get; set; }
    [CsvColumn(CanBeNull = true)] public string ShopperAction { get; set; }
    /// <summary>
    /// The Shopper and ShopperBoutique headers map to id-suffixed properties through Name.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "Shopper")] public string ShopperId { get; set; }
    [CsvColumn(CanBeNull = true, Name = "ShopperBoutique")] public string ShopperBoutiqueId { get; set; }
    [CsvColumn(CanBeNull = true)] public string ShopperDuration { get; set; }
    [CsvColumn(CanBeNull = true)] public string ShopperEndDate { get; set; }
    [CsvColumn(CanBeNull = true)] public string QuestEvent { get; set; }
    #endregion Extract Fields
}
