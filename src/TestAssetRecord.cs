/*
 * One LINQtoCSV row with three optional text columns, each bound by its header name.
 */
using LINQtoCSV;

public class TestAssetRecord
{
	[CsvColumn(CanBeNull=true, Name="Import")] public string Import {get;set;}
	[CsvColumn(CanBeNull=true, Name="ItemId")] public string ItemId {get;set;}
	[CsvColumn(CanBeNull=true, Name="AssetType")] public string AssetType {get;set;}
}
