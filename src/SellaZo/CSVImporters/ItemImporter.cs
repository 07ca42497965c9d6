using EvdaFen.Data;
using System.Collections.Generic;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the items, the asset rows that products and customisations point at.
	/// ImportedAssetId maps a 3D asset id and ImportedJsonId a json asset id to the first item
	/// that uses it.
	/// </summary>
	public class ItemImporter : CsvImporter
	{
		public IDictionary<int, int> ImportedAssetId = new Dictionary<int, int>();
		public IDictionary<int, int> ImportedJsonId = new Dictionary<int, int>();

		public ItemImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<ItemRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var item = new Item
				{
					ItemId = record.ItemId,
					CategoryId = record.CategoryId,
					AssetType = record.AssetType,
					AppLibrary3DAssetId = record.AppLibrary3DAssetId,
					AppLibrary3DTextureId = record.AppLibrary3DTextureId,
					AppLibrary3DTemplateId = record.AppLibrary3DTemplateId,
					AppLibraryJsonAssetId = record.AppLibraryJsonAssetId,
					JsonType = record.JsonType,
					JsonData = record.JsonData,
					ItemType = string.Empty
				};
				item.Create();

				if (item.IsJsonAsset)
				{
					if (!ImportedJsonId.ContainsKey(item.AppLibraryJsonAssetId))
						ImportedJsonId.Add(item.AppLibraryJsonAssetId, item.ItemId);
				}
				else if (!ImportedAssetId.ContainsKey(item.AppLibrary3DAssetId))
				{
					ImportedAssetId.Add(item.AppLibrary3DAssetId, item.ItemId);
				}
			}
		}
	}
}
