using UnityEngine;
using LINQtoCSV;

public class FloorTileRecord  {

	public FloorTileRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "FloorTileId")]
	public string FloorTileId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "BoutiqueId")]
	public string BoutiqueId {
		get; set;
	}
	
	/// <summary>
	/// DisplayOrder and TileOrder are both text. Compared as strings, "10" sorts before "9", so
	/// ordering by them needs a numeric conversion first.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "DisplayOrder")]
	public string DisplayOrder {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "TileOrder")]
	public string TileOrder {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "DisplayName")]
	public string DisplayName {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "CoinCost")]
	public string CoinCost {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "GemCost")]
	public string GemCost {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "UnlockLevel")]
	public string UnlockLevel {
		get; set;
	}
	
	/// <summary>
	/// UnlockQuestId sits beside UnlockLevel as a separate text column. Nothing here says which one
	/// applies when both are filled.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "UnlockQuestId")]
	public string UnlockQuestId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "ThumbnailId")]
	public string ThumbnailId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "IsHidden")]
	public string IsHidden {
		get; set;
	}
	
	/// <summary>
	/// Feature1 to Feature6 are six fixed columns, one more than the contest reward tag row has.
	/// Adding a seventh means adding a property with a matching Name.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "Feature1")]
	public string Feature1 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Feature2")]
	public string Feature2 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Feature3")]
	public string Feature3 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Feature4")]
	public string Feature4 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Feature5")]
	public string Feature5 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Feature6")]
	public string Feature6 {
		get; set;
	}
	
	/// <summary>
	/// Color1 to Color3 are read as raw strings, and no color format is checked here.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "Color1")]
	public string Color1 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Color2")]
	public string Color2 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Color3")]
	public string Color3 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "QuestEvent")]
	public string QuestEvent {
		get; set;
	}
}
