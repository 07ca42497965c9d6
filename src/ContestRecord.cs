/*
 * Holds one contest row from a CSV read through LINQtoCSV, with one string property per named
 * column covering titles and text, timing, voting limits, reward tiers and unlock costs. No value
 * is converted or validated here, so numbers, percentages and times reach callers as raw text.
 * Several properties share a theme but are independent columns. The attribute Name, rather than
 * the property name, decides which column feeds each one.
 */
using LINQtoCSV;

public class ContestRecord
{
    /// <summary>
    /// Required by LINQtoCSV, which creates each record with a parameterless constructor before
    /// filling its properties.
    /// </summary>
    public ContestRecord() { }
    
	[CsvColumn(CanBeNull = true, Name = "Import")]
    public string Import { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "Contestid")]
    public string Contestid { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "ContestType")]
    public string ContestType { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "RewardParticipantType")]
    public string RewardParticipantType { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "RewardGoodType")]
    public string RewardGoodType { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "RewardGreatType")]
    public string RewardGreatType { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "Title")]
    public string Title { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "Detail")]
    public string Detail { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "VoteDescription")]
    public string VoteDescription { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "ImageKeywords")]
    public string ImageKeywords { get; set; }
    
	/// <summary>
	/// StartTime and EndTime are separate columns from StartTimestamp and EndTimestamp below, and
	/// nothing here keeps the two forms consistent.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "StartTime")]
    public string StartTime { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "EndTime")]
    public string EndTime { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "StartTimestamp")]
    public string StartTimestamp { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "EndTimestamp")]
    public string EndTimestamp { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "MaxVoting")]
    public string MaxVoting { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "MaxVotingPerPlayer")]
    public string MaxVotingPerPlayer { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "AlreadyVoted")]
    public string AlreadyVoted { get; set; }
    
	/// <summary>
	/// The Participant, Good and Great tiers each pair a Type column above with a Value column
	/// here, and both are left as text.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "RewardParticipantValue")]
    public string RewardParticipantValue { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "RewardGoodValue")]
    public string RewardGoodValue { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "RewardGreatValue")]
    public string RewardGreatValue { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "RewardExtra")]
    public string RewardExtra { get; set; }
    
	/// <summary>
	/// These percentages are kept as text, so a caller comparing them must parse them first.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "GoodResultPercent")]
    public string GoodResultPercent { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "GreatResultPercent")]
    public string GreatResultPercent { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "TableName")]
    public string TableName { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "BasePercent")]
    public string BasePercent { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "LastUpdate")]
    public string LastUpdate { get; set; }

	/// <summary>
	/// ReqKey and RewardKey are read as plain strings, and nothing here links them to other
	/// records.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ReqKey")]
	public string ReqKey { get; set; }

	[CsvColumn(CanBeNull = true, Name = "RewardKey")]
	public string RewardKey { get; set; }


	[CsvColumn(CanBeNull = true, Name = "RewardCoins")]
	public string RewardCoins { get; set; }

	[CsvColumn(CanBeNull = true, Name = "UnlockCoins")]
	public string UnlockCoins { get; set; }

	[CsvColumn(CanBeNull = true, Name = "UnlockGems")]
	public string UnlockGems { get; set; }


	[CsvColumn(CanBeNull = true, Name = "RewardItemName")]
	public string RewardItemName { get; set; }


	[CsvColumn(CanBeNull = true, Name = "UnlockLevel")]
	public string UnlockLevel { get; set; }


	/// <summary>
	/// The header is spelled MoodboardBgId while the property is MoodBoardBgId; Name sets the
	/// column, so the property's spelling does not affect reading.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "MoodboardBgId")]
	public string MoodBoardBgId { get; set; }

	[CsvColumn(CanBeNull = true, Name = "FashionBgId")]
	public string FashionBgId { get; set; }

	[CsvColumn(CanBeNull = true, Name = "Brand")]
	public string Brand { get; set; }

}
