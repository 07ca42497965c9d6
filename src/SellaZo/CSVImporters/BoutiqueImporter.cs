/*
 * Reads boutique rows from the CSV and creates one Boutique record for each row marked for import.
 * Numeric columns go through ParseInt. Names, prefabs, scene, bundle file names and the two
 * default grid columns are stored as read.
 */
using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the boutiques: size, capacity, unlock price, default floor and walls, scenes.
	/// </summary>
	public class BoutiqueImporter : CsvImporter
	{
		public BoutiqueImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<BoutiqueRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				// Rows whose Import column is not "Y" in either case are skipped, blank ones
				// included.
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				// The two default grid columns stay raw text here, and the record's FileName
				// columns fill the Filename properties.
				var row = new Boutique
				{
					BoutiqueId = ParseInt(record.BoutiqueId),
					BoutiqueName = record.BoutiqueName,
					BoutiqueNameShort = record.BoutiqueNameShort,
					SizeX = ParseInt(record.SizeX),
					SizeZ = ParseInt(record.SizeZ),
					CustomerCapacity = ParseInt(record.CustomerCapacity),
					FloorTilePrefab = record.FloorTilePrefab,
					FloorTileBundlePath = record.FloorTileBundlePath,
					UnlockLevel = ParseInt(record.UnlockLevel),
					UnlockCoin = ParseInt(record.UnlockCoin),
					UnlockGem = ParseInt(record.UnlockGem),
					DefaultWallpaperId = ParseInt(record.DefaultWallpaperId),
					DefaultTileId = ParseInt(record.DefaultTileId),
					DefaultFloorTileIdGrid = record.DefaultFloorTileIdGrid,
					DefaultWallpaperIdGrid = record.DefaultWallpaperIdGrid,
					SceneName = record.SceneName,
					StreamingBundleFilename = record.StreamingBundleFileName,
					ShopPrefab = record.ShopPrefab,
					ShopStreamingBundleFilename = record.ShopStreamingBundleFileName,
					StartingCapacity = ParseInt(record.StartingCapacity),
					CapacityCostFactor1 = ParseInt(record.CapacityCostFactor1),
					CapacityCostFactor2 = ParseInt(record.CapacityCostFactor2)
				};
				// Create is called per row, in file order.
				row.Create();
			}
		}
	}
}
