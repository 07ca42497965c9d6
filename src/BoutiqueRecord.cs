/*
 * Maps one row of the boutique CSV sheet for LINQtoCSV: names, floor size, capacity and its cost
 * factors, unlock prices, default wallpaper and tile ids, and the scene, prefab and bundle files.
 * All columns are optional strings, so numeric ones must be parsed by the reader.
 */
using LINQtoCSV;

public class BoutiqueRecord
{
	public BoutiqueRecord()
	{}

	[CsvColumn (CanBeNull = true, Name = "Import")]
	public string Import { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string BoutiqueId { get; set; }

	
	[CsvColumn (CanBeNull = true, Name = "BoutiqueName")]
	public string BoutiqueName { get; set; }

	
	[CsvColumn (CanBeNull = true, Name = "BoutiqueNameShort")]
	public string BoutiqueNameShort { get; set; }

	
	/// <summary>
	/// SizeX and SizeZ are kept as text; a malformed size is only noticed when a consumer parses
	/// it.
	/// </summary>
	[CsvColumn (CanBeNull = true, Name="SizeX")]
	public string SizeX { get; set; }

	
	[CsvColumn (CanBeNull = true, Name="SizeZ")]
	public string SizeZ { get; set; }

	
	[CsvColumn (CanBeNull = true, Name="CustomerCapacity")]
	public string CustomerCapacity { get; set; }

	
	[CsvColumn (CanBeNull = true, Name="FloorTilePrefab")]
	public string FloorTilePrefab { get; set; }

	
	[CsvColumn (CanBeNull = true, Name="FloorTileBundlePath")]
	public string FloorTileBundlePath { get; set; }


	
	[CsvColumn (CanBeNull = true)]
	public string UnlockLevel { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string UnlockCoin { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string UnlockGem { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string DefaultWallpaperId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string DefaultTileId { get; set; }

	
	/// <summary>
	/// The Grid default columns are read separately from DefaultWallpaperId and DefaultTileId, and
	/// nothing here requires either pair to be filled.
	/// </summary>
	[CsvColumn (CanBeNull = true)]
	public string DefaultFloorTileIdGrid { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string DefaultWallpaperIdGrid { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string SceneName { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string StreamingBundleFileName { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string ShopPrefab { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string ShopStreamingBundleFileName { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string StartingCapacity { get; set; }

	
	/// <summary>
	/// CapacityCostFactor1 and CapacityCostFactor2 are independent strings; how they combine with
	/// StartingCapacity is left to the consumer.
	/// </summary>
	[CsvColumn (CanBeNull = true)]
    public string CapacityCostFactor1 { get; set; }

	
	[CsvColumn (CanBeNull = true)]
    public string CapacityCostFactor2 { get; set; }
	
	
}
