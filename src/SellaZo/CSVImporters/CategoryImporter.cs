/*
 * Reads category rows from the CSV and creates a Category entity for each row marked Y. Each
 * category is linked to a meta category through a name lookup supplied by the caller. That lookup
 * must already hold the imported MetaCategory entities before this import runs.
 */
using System.Collections.Generic;
using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	public class CategoryImporter : CsvImporter
	{
		// Key being MetaCategory name, Value being the corresponding MetaCategory entity
		private IDictionary<string, MetaCategory> ImportedMetaCategories;

		public CategoryImporter(string csvFilename, IDictionary<string, MetaCategory> importedMetaCategories) : base(csvFilename)
		{
			ImportedMetaCategories = importedMetaCategories;
		}

		public override void Import()
		{
			var records = csvContext.Read<CategoryRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
				   continue;

				// OnlyForYou and CanDressup become true for any parsed value above zero, so "2"
				// counts as true while "0" or a negative number gives false.
				var category = new Category
				{
					CategoryId 			= ParseInt(record.CategoryId),
					DisplayName 		= record.DisplayName,
					SpriteName 			= record.SpriteName,
					Order 				= ParseInt(record.Order),
					OnlyForYou 			= ParseInt(record.OnlyForYou) > 0,
					CanDressup 			= ParseInt(record.CanDressup) > 0,
					UnlockLevel 		= ParseInt(record.UnlockLevel),
					ParentCategoryId    = ParseInt(record.ParentCategoryId),
					DressupUnlockLevel 	= ParseInt(record.DressupUnlockLevel),
					UITabGroup 			= ParseInt(record.UITabGroup),
				};

				var tabGroup = ParseInt(record.UITabGroup);

				// MetaCategoryId is only set when the column names a key in the lookup; an empty
				// column or an unknown name leaves it at its default.
				if (record.MetaCategory != null 
						&& ImportedMetaCategories.ContainsKey(record.MetaCategory))
				{
					category.MetaCategoryId = ImportedMetaCategories[record.MetaCategory].MetaCategoryId;
				}
				
				category.Create();
			}
		}
	}
}
