/*
 * Reads the reward deal set content sheet and creates one RewardDealSetContent per row marked for
 * import. Each row's type name and id pass through ContentReference.Resolve with the product and
 * look maps handed in, so those must be filled first; the resolved values, not the raw cells, are
 * stored along with the set id and quantity.
 */
using EvdaFen.Data;
using System.Collections.Generic;
using SellaZo.Models.DB;
using UnityEngine;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports what each reward deal set holds. A product or look id that was not imported is logged
	/// and its row skipped.
	/// </summary>
	public class RewardDealSetContentImporter : CsvImporter
	{
		/// <summary>
		/// Products by id, supplied by the caller and only read here.
		/// </summary>
		private IDictionary<int, Product> ImportedProducts;
		private IDictionary<int, YouCustomization> ImportedYouCustomizations;

		public RewardDealSetContentImporter(string csvFilename, IDictionary<int, Product> importedProducts, IDictionary<int, YouCustomization> importedYouCustomizations) : base(csvFilename)
		{
			ImportedProducts = importedProducts;
			ImportedYouCustomizations = importedYouCustomizations;
		}

		public override void Import()
		{
			var records = csvContext.Read<RewardDealSetContentRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				string typeName;
				int contentId;
				// A false result logs the raw type and id cells and drops the row; nothing is
				// written for it.
				if (!ContentReference.Resolve(record.ContentTypeName, ParseInt(record.ContentId), ImportedProducts, ImportedYouCustomizations, out typeName, out contentId))
				{
					Debug.LogError(string.Format("RewardDealSetContent id {0}: {1} {2} not found", record.RewardDealSetContentId, record.ContentTypeName, record.ContentId));
					continue;
				}

				var content = new RewardDealSetContent
				{
					RewardDealSetContentId = ParseInt(record.RewardDealSetContentId),
					RewardDealSetId = ParseInt(record.RewardDealSetId),
					ContentTypeName = typeName,
					ContentId = contentId,
					Quantity = ParseInt(record.Quantity)
				};
				content.Create();
			}
		}
	}
}
