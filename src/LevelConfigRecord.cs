using UnityEngine;
using LINQtoCSV;

public class LevelConfigRecord  {

	public LevelConfigRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	/// <summary>
	/// The sheet header is "Level" while the property is UserLevel. The Name string controls which
	/// column fills it.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "Level")]
	public string UserLevel {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "RequireXp")]
	public string RequireXp {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "RewardCoin")]
	public string RewardCoin {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "RewardGem")]
	public string RewardGem {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "SlotUnlockCoinCost")]
	public string SlotUnlockCoinCost {
		get; set;
	}
	
	/// <summary>
	/// CustomersPerMinute is text, so a rate such as 2.5 is kept exactly as written.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "CustomersPerMinute")]
	public string CustomersPerMinute {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "LevelUpMessage")]
	public string LevelUpMessage {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "MaxViewsPerSession")]
	public string MaxViewsPerSession {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "VideoCashReward")]
	public string VideoCashReward {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "VideoGemReward")]
	public string VideoGemReward {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "MaxAssistCap")]
	public string MaxAssistCap {
		get; set;
	}
	
	/// <summary>
	/// ChallengeCashMultiplier and BaseVoteCash are separate text columns. This class does not
	/// combine them.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ChallengeCashMultiplier")]
	public string ChallengeCashMultiplier {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "BaseVoteCash")]
	public string BaseVoteCash {
		get; set;
	}
}
