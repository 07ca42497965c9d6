/*
 * Describes one customization row loaded by LINQtoCSV. Each property is a string bound to the
 * header named in its attribute, and empty cells are allowed, so costs, levels and flags all
 * arrive as unparsed text.
 */
using LINQtoCSV;

public class YouCustomizationRecord
{
	[CsvColumn(CanBeNull=true, Name="Import")] public string Import {get;set;}
	/// <summary>
	/// YouCustomizationId, AssetId and JsonId are three separate identifier columns; none of them
	/// is linked to another here.
	/// </summary>
	[CsvColumn(CanBeNull=true, Name="YouCustomizationId")] public string YouCustomizationId {get;set;}
	[CsvColumn(CanBeNull=true, Name="AssetId")] public string AssetId {get;set;}
	[CsvColumn(CanBeNull=true, Name="JsonId")] public string JsonId {get;set;}
	[CsvColumn(CanBeNull=true, Name="CategoryId")] public string CategoryId {get;set;}
	/// <summary>
	/// The header MinVIPLevel is read into MinVipLevel; the binding follows the Name value, not the
	/// property name.
	/// </summary>
	[CsvColumn(CanBeNull=true, Name="MinVIPLevel")] public string MinVipLevel {get;set;}
	[CsvColumn(CanBeNull=true, Name="UnlockLevel")] public string UnlockLevel {get;set;}
	[CsvColumn(CanBeNull=true, Name="CoinCost")] public string CoinCost {get;set;}
	[CsvColumn(CanBeNull=true, Name="GemCost")] public string GemCost {get;set;}
	[CsvColumn(CanBeNull=true, Name="Name")] public string Name {get;set;}
	[CsvColumn(CanBeNull=true, Name="IsHidden")] public string IsHidden {get;set;}
	[CsvColumn(CanBeNull=true, Name="TattooUILabel")] public string TattooUILabel {get;set;}
	/// <summary>
	/// Feature1 to Feature6 and Color1 to Color3 repeat the layout of the wallpaper record's
	/// columns with the same names.
	/// </summary>
	[CsvColumn(CanBeNull=true, Name="Feature1")] public string Feature1 {get;set;}
	[CsvColumn(CanBeNull=true, Name="Feature2")] public string Feature2 {get;set;}
	[CsvColumn(CanBeNull=true, Name="Feature3")] public string Feature3 {get;set;}
	[CsvColumn(CanBeNull=true, Name="Feature4")] public string Feature4 {get;set;}
	[CsvColumn(CanBeNull=true, Name="Feature5")] public string Feature5 {get;set;}
	[CsvColumn(CanBeNull=true, Name="Feature6")] public string Feature6 {get;set;}
	[CsvColumn(CanBeNull=true, Name="Color1")] public string Color1 {get;set;}
	[CsvColumn(CanBeNull=true, Name="Color2")] public string Color2 {get;set;}
	[CsvColumn(CanBeNull=true, Name="Color3")] public string Color3 {get;set;}
	[CsvColumn(CanBeNull=true, Name="QuestEvent")] public string QuestEvent {get;set;}
	/// <summary>
	/// DailyLimitedTime and Purpose close the column list, and both are plain text like the rest.
	/// </summary>
	[CsvColumn(CanBeNull=true, Name="DailyLimitedTime")] public string DailyLimitedTime {get;set;}
	[CsvColumn(CanBeNull=true, Name="Purpose")] public string Purpose {get;set;}
}
