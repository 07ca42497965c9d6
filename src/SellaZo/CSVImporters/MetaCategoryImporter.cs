using EvdaFen.Data;
using System.Collections.Generic;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the meta categories. ImportedMetaCategories maps each display name to its row, for
	/// the category and furniture type imports that name their meta category.
	/// </summary>
	public class MetaCategoryImporter : CsvImporter
	{
		public IDictionary<string, MetaCategory> ImportedMetaCategories = new Dictionary<string, MetaCategory>();

		public MetaCategoryImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<MetaCategoryRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var metaCategory = new MetaCategory
				{
					MetaCategoryId = record.MetaCategoryId,
					DisplayName = record.DisplayName,
					SpriteName = record.SpriteName
				};
				metaCategory.Create();
				ImportedMetaCategories[metaCategory.DisplayName] = metaCategory;
			}
		}
	}
}
