using UnityEngine;
using LINQtoCSV;

public class ExpressionRecord  {

	public ExpressionRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "ExpressionId")]
	public string ExpressionId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "FaceAnimationAssetId")]
	public string FaceAnimationAssetId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "GemCost")]
	public string GemCost {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "CoinCost")]
	public string CoinCost {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "UnlockLevel")]
	public string UnlockLevel {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Name")]
	public string Name {
		get; set;
	}
	
	/// <summary>
	/// IsHidden is text, not a bool, so a value such as "1" or "TRUE" is kept exactly as written.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "IsHidden")]
	public string IsHidden {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "QuestEvent")]
	public string QuestEvent {
		get; set;
	}
}
