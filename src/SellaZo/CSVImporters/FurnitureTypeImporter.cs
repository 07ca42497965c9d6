using EvdaFen.Data;
using System.Collections.Generic;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the furniture types. ImportedFurnitureTypes maps each type name to its id and
	/// DisplayNameToNameDictionary each display name to the type name, for the imports that name
	/// a furniture type.
	/// </summary>
	public class FurnitureTypeImporter : CsvImporter
	{
		private IDictionary<string, MetaCategory> ImportedMetaCategories;

		public IDictionary<string, int> ImportedFurnitureTypes = new Dictionary<string, int>();
		public IDictionary<string, string> DisplayNameToNameDictionary = new Dictionary<string, string>();

		public FurnitureTypeImporter(string csvFilename, IDictionary<string, MetaCategory> importedMetaCategories) : base(csvFilename)
		{
			ImportedMetaCategories = importedMetaCategories;
		}

		public override void Import()
		{
			var records = csvContext.Read<FurnitureTypeRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var furnitureType = new FurnitureType
				{
					FurnitureTypeId = ParseInt(record.FurnitureTypeId),
					Name = record.Name,
					DisplayName = record.DisplayName,
					Order = ParseInt(record.Order),
					ParentFurnitureTypeId = ParseInt(record.ParentFurnitureTypeId),
					UITabGroup = ParseInt(record.UITabGroup),
					IsStockable = ParseInt(record.IsStockable) > 0,
					StockSound = record.StockSound
				};

				// As in the category import, an unknown meta category name leaves the id at 0.
				if (record.MetaCategory != null && ImportedMetaCategories.ContainsKey(record.MetaCategory))
				{
					furnitureType.MetaCategoryId = ImportedMetaCategories[record.MetaCategory].MetaCategoryId;
				}

				furnitureType.Create();
				ImportedFurnitureTypes[furnitureType.Name] = furnitureType.FurnitureTypeId;
				if (!string.IsNullOrEmpty(furnitureType.DisplayName))
				{
					DisplayNameToNameDictionary[furnitureType.DisplayName] = furnitureType.Name;
				}
			}
		}
	}
}
