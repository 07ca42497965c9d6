/*
 * Maps one row of a CSV sheet onto an object through LINQtoCSV. Each property is bound to the
 * header given in its CsvColumn attribute, and every column is text, so ids and tags arrive
 * exactly as written, unparsed and allowed to be empty.
 */
using UnityEngine;
using LINQtoCSV;

public class ContestRewardItemTagRecord  {

	/// <summary>
	/// LINQtoCSV creates each row object through a public parameterless constructor, so this
	/// constructor has to stay even though it is empty.
	/// </summary>
	public ContestRewardItemTagRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "ItemId")]
	public string ItemId {
		get; set;
	}
	
	/// <summary>
	/// Feature1 to Feature5 and Color1 to Color3 are separate fixed columns. A sixth feature needs
	/// a new property whose Name matches the new header.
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
	
	[CsvColumn(CanBeNull = true, Name = "AssetId")]
	public string AssetId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "RewardItemName")]
	public string RewardItemName {
		get; set;
	}
}
