/*
 * Holds one row of a VIP level table read through LINQtoCSV. Each property receives the cell under
 * the header given in its Name, and every cell may be empty. All values, including points, prices
 * and bonuses, stay as strings.
 */
using LINQtoCSV;

public class VipLevelConfigRecord
{
	[CsvColumn(CanBeNull=true, Name="Import")] public string Import {get;set;}
	/// <summary>
	/// The header VIP_Level maps to VipLevel; the binding follows Name, so the underscore stays in
	/// the file.
	/// </summary>
	[CsvColumn(CanBeNull=true, Name="VIP_Level")] public string VipLevel {get;set;}
	[CsvColumn(CanBeNull=true, Name="TotalPoints")] public string TotalPoints {get;set;}
	[CsvColumn(CanBeNull=true, Name="RequirePoints")] public string RequirePoints {get;set;}
	[CsvColumn(CanBeNull=true, Name="DisplayName")] public string DisplayName {get;set;}
	/// <summary>
	/// The header FasterOrderTime is read into FastOrderTime; the shorter property name does not
	/// affect matching.
	/// </summary>
	[CsvColumn(CanBeNull=true, Name="FasterOrderTime")] public string FastOrderTime {get;set;}
	[CsvColumn(CanBeNull=true, Name="IAP_CurrencyBought")] public string IAP_CurrencyBought {get;set;}
	[CsvColumn(CanBeNull=true, Name="CleanupBonus")] public string CleanupBonus {get;set;}
	[CsvColumn(CanBeNull=true, Name="DesignPrice")] public string DesignPrice {get;set;}
	[CsvColumn(CanBeNull=true, Name="RackTableCapacityPrices")] public string RackTableCapacityPrices {get;set;}
	[CsvColumn(CanBeNull=true, Name="LookItemPrices")] public string LookItemPrices {get;set;}
	[CsvColumn(CanBeNull=true, Name="SoldBonus")] public string SoldBonus {get;set;}
	[CsvColumn(CanBeNull=true, Name="QuestReward_XP")] public string QuestReward_XP {get;set;}
	[CsvColumn(CanBeNull=true, Name="TileWallPrices")] public string TileWallPrices {get;set;}
	[CsvColumn(CanBeNull=true, Name="FurniturePrices")] public string FurniturePrices {get;set;}
	[CsvColumn(CanBeNull=true, Name="UserExtraMaxKeys")] public string UserExtraMaxKeys {get;set;}
	/// <summary>
	/// FasterAssistRequests and MoreAssistRequests (next line) feed the shorter-named FasterAssist
	/// and MoreAssist.
	/// </summary>
	[CsvColumn(CanBeNull=true, Name="FasterAssistRequests")] public string FasterAssist {get;set;}
	[CsvColumn(CanBeNull=true, Name="MoreAssistRequests")] public string MoreAssist {get;set;}
	[CsvColumn(CanBeNull=true, Name="Unlocked")] public string Unlocked {get;set;}
	[CsvColumn(CanBeNull=true, Name="BundleName")] public string BundleName {get;set;}
	[CsvColumn(CanBeNull=true, Name="BundleLevel")] public string BundleLevel {get;set;}
	/// <summary>
	/// The header is just Id, and this property is where that cell ends up.
	/// </summary>
	[CsvColumn(CanBeNull=true, Name="Id")] public string VipLevelConfigId {get;set;}
	[CsvColumn(CanBeNull=true, Name="ExtraGacha")] public string ExtraGacha {get;set;}
}
