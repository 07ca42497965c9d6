using UnityEngine;
using LINQtoCSV;

public class FurnitureRecord  {

	/// <summary>
	/// LINQtoCSV needs this public parameterless constructor to create a row object for each line
	/// it reads.
	/// </summary>
	public FurnitureRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "FurnitureId")]
	public string FurnitureId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "FurnitureName")]
	public string FurnitureName {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "DisplayName")]
	public string DisplayName {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "ManufacturerId")]
	public string ManufacturerId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "FurnitureType")]
	public string FurnitureType {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "OccupiedLayer")]
	public string OccupiedLayer {
		get; set;
	}
	
	/// <summary>
	/// HasPodium, CanAttachToPodium, HasWall and CanAttachToWall are strings, not bools, so "true",
	/// "1" and an empty cell all load unchanged.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "HasPodium")]
	public string HasPodium {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "CanAttachToPodium")]
	public string CanAttachToPodium {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "HasWall")]
	public string HasWall {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "CanAttachToWall")]
	public string CanAttachToWall {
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
	
	[CsvColumn(CanBeNull = true, Name = "XpGain")]
	public string XpGain {
		get; set;
	}
	
	/// <summary>
	/// The header is "CleanupCoinGain" but the property is CleanUpCoinGain. Binding follows the
	/// Name string, so renaming the property leaves the column mapping intact, while editing Name
	/// changes which header is read.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "CleanupCoinGain")]
	public string CleanUpCoinGain {
		get; set;
	}
	
	/// <summary>
	/// The same split between header and property spelling applies here, with "CleanupXpGain" bound
	/// to CleanUpXpGain.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "CleanupXpGain")]
	public string CleanUpXpGain {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "UnlockLevel")]
	public string UnlockLevel {
		get; set;
	}
	
	/// <summary>
	/// The footprint uses SizeX and SizeZ. The boutique expansion row uses SizeX and SizeY instead.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "SizeX")]
	public string SizeX {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "SizeZ")]
	public string SizeZ {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "ResourcePath")]
	public string ResourcePath {
		get; set;
	}
	
	/// <summary>
	/// MaxQty, PriceEscalateFactor and MaxQtyGemUnlockCost are stored as text, so a fractional
	/// factor such as 1.5 keeps its written form until some reader converts it.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "MaxQty")]
	public string MaxQty {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "BoutiqueId")]
	public string BoutiqueId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "PriceEscalateFactor")]
	public string PriceEscalateFactor {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "MaxQtyGemUnlockCost")]
	public string MaxQtyGemUnlockCost {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "IsHidden")]
	public string IsHidden {
		get; set;
	}
	
	/// <summary>
	/// ColorCode1 opens the first of four groups of ten columns. Each group has a ColorCode, six
	/// CnFeature columns and three CnColor columns, which makes 40 columns in all. Adding a fifth
	/// group means adding ten properties with matching Names.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ColorCode1")]
	public string ColorCode1 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C1Feature1")]
	public string C1Feature1 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C1Feature2")]
	public string C1Feature2 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C1Feature3")]
	public string C1Feature3 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C1Feature4")]
	public string C1Feature4 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C1Feature5")]
	public string C1Feature5 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C1Feature6")]
	public string C1Feature6 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C1Color1")]
	public string C1Color1 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C1Color2")]
	public string C1Color2 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C1Color3")]
	public string C1Color3 {
		get; set;
	}
	
	/// <summary>
	/// The second group repeats the first group's shape with the C2 prefix.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ColorCode2")]
	public string ColorCode2 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C2Feature1")]
	public string C2Feature1 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C2Feature2")]
	public string C2Feature2 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C2Feature3")]
	public string C2Feature3 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C2Feature4")]
	public string C2Feature4 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C2Feature5")]
	public string C2Feature5 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C2Feature6")]
	public string C2Feature6 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C2Color1")]
	public string C2Color1 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C2Color2")]
	public string C2Color2 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C2Color3")]
	public string C2Color3 {
		get; set;
	}
	
	/// <summary>
	/// The third group follows the same ten-column layout with the C3 prefix.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ColorCode3")]
	public string ColorCode3 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C3Feature1")]
	public string C3Feature1 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C3Feature2")]
	public string C3Feature2 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C3Feature3")]
	public string C3Feature3 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C3Feature4")]
	public string C3Feature4 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C3Feature5")]
	public string C3Feature5 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C3Feature6")]
	public string C3Feature6 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C3Color1")]
	public string C3Color1 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C3Color2")]
	public string C3Color2 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C3Color3")]
	public string C3Color3 {
		get; set;
	}
	
	/// <summary>
	/// The fourth and last group uses the C4 prefix.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ColorCode4")]
	public string ColorCode4 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C4Feature1")]
	public string C4Feature1 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C4Feature2")]
	public string C4Feature2 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C4Feature3")]
	public string C4Feature3 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C4Feature4")]
	public string C4Feature4 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C4Feature5")]
	public string C4Feature5 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C4Feature6")]
	public string C4Feature6 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C4Color1")]
	public string C4Color1 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C4Color2")]
	public string C4Color2 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "C4Color3")]
	public string C4Color3 {
		get; set;
	}
	
	/// <summary>
	/// QuestEvent is the final column and is text like the rest of the row.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "QuestEvent")]
	public string QuestEvent {
		get; set;
	}
}
