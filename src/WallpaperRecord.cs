/*
 * Maps one wallpaper table row, read by LINQtoCSV, onto string properties named after their column
 * headers. Any cell may be empty, and every value is kept as text.
 */
using LINQtoCSV;

public class WallpaperRecord
{
	[CsvColumn(CanBeNull=true, Name="Import")] public string Import {get;set;}
	[CsvColumn(CanBeNull=true, Name="WallpaperId")] public string WallpaperId {get;set;}
	[CsvColumn(CanBeNull=true, Name="WallpaperName")] public string WallpaperName {get;set;}
	[CsvColumn(CanBeNull=true, Name="DisplayName")] public string DisplayName {get;set;}
	/// <summary>
	/// Coin and gem costs arrive as raw text, not numbers, so whatever format the sheet uses passes
	/// through as it is.
	/// </summary>
	[CsvColumn(CanBeNull=true, Name="CoinCost")] public string CoinCost {get;set;}
	[CsvColumn(CanBeNull=true, Name="GemCost")] public string GemCost {get;set;}
	[CsvColumn(CanBeNull=true, Name="UnlockLevel")] public string UnlockLevel {get;set;}
	[CsvColumn(CanBeNull=true, Name="UnlockQuestId")] public string UnlockQuestId {get;set;}
	[CsvColumn(CanBeNull=true, Name="ResourcePath")] public string ResourcePath {get;set;}
	[CsvColumn(CanBeNull=true, Name="BoutiqueId")] public string BoutiqueId {get;set;}
	/// <summary>
	/// IsHidden is text too, so whatever marks true or false in the sheet is not interpreted here.
	/// </summary>
	[CsvColumn(CanBeNull=true, Name="IsHidden")] public string IsHidden {get;set;}
	/// <summary>
	/// Six Feature columns and three Color columns follow the same numbered pattern. Each is a
	/// separate header, so adding a seventh feature needs a new property with its own Name.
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
}
