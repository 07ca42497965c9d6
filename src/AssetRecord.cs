/*
 * Maps one row of the asset CSV sheet for LINQtoCSV: identifiers, placement offsets and rotations,
 * unlock rules, prices and timings, up to six feature and three color tags, plus quest and
 * daily-limit columns. Every value is an optional string, so empty cells load without error and
 * any number or flag must be parsed by whoever consumes the record.
 */
using LINQtoCSV;

public class AssetRecord
{
	public AssetRecord()
	{}

	[CsvColumn (CanBeNull = true, Name = "Import")]
	public string Import { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string ProductId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string BrandId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string ItemId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string PropsId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string ProductBehaviourId { get; set; }

	
	[CsvColumn (CanBeNull = true, Name="AssetOffset")]
	public string AssetOffset { get; set; }

	
	[CsvColumn (CanBeNull = true, Name="AssetRotation")]
	public string AssetRotation { get; set; }

    /// <summary>
    /// The sheet spells this header AssetCloseupOffset with a lowercase u; the explicit Name keeps
    /// that header bound to the differently cased property, and the rotation column below works the
    /// same way.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "AssetCloseupOffset")]
    public string AssetCloseUpOffset { get; set; }


    [CsvColumn(CanBeNull = true, Name = "AssetCloseupRotation")]
    public string AssetCloseUpRotation { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string ItemName { get; set; }

	
	[CsvColumn (CanBeNull = true, Name="FurnitureType")]
	public string FurnitureType { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string CategoryId { get; set; }

	
	/// <summary>
	/// Header MinVIPLevel is mapped by Name onto the MinVipLevel property, so renaming either side
	/// alone breaks the binding.
	/// </summary>
	[CsvColumn (CanBeNull = true, Name="MinVIPLevel")]
	public string MinVipLevel { get; set; }

	
	[CsvColumn (CanBeNull = true, Name = "UnlockLevel")]
	public string UnlockLevel { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Template { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string OrderTime { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string SellPricePerPiece { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string OrderCostInt { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string CustomersPerMinute { get; set; }

	
	/// <summary>
	/// The clean-up columns are named CleanUpCoin and CleanUpXp in the sheet but end in Gain on the
	/// properties; Name bridges the difference.
	/// </summary>
	[CsvColumn (CanBeNull = true, Name = "CleanUpCoin")]
	public string CleanUpCoinGain { get; set; }

	
	[CsvColumn (CanBeNull = true, Name = "CleanUpXp")]
	public string CleanUpXpGain { get; set; }

	
	[CsvColumn (CanBeNull = true, Name = "OrderXp")]
	public string OrderXp { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Quantity { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string AssetTags { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string GemOrderCost { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string BoutiqueId { get; set; }


	
	[CsvColumn (CanBeNull = true)]
	public string CoinDesignCost { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string GemDesignCost { get; set; }

	
	/// <summary>
	/// IsHidden and IsNUXEarlyItem are flags held as text rather than bool, so their encoding is
	/// decided by the reader.
	/// </summary>
	[CsvColumn (CanBeNull = true)]
	public string IsHidden { get; set; }
	
	[CsvColumn (CanBeNull = true)]
	public string IsNUXEarlyItem { get; set; }

	
	/// <summary>
	/// Feature1 to Feature6 and Color1 to Color3 are independent columns; any of them may be left
	/// empty.
	/// </summary>
	[CsvColumn (CanBeNull = true)]
	public string Feature1 { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Feature2 { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Feature3 { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Feature4 { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Feature5 { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Feature6 { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Color1 { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Color2 { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Color3 { get; set; }


	[CsvColumn (CanBeNull = true)]
    public string QuestEvent{ get; set; }

	[CsvColumn (CanBeNull = true)]
	public string DailyLimitedTime{ get; set; }

	[CsvColumn (CanBeNull = true)]
	public string Purpose { get; set; }
}
