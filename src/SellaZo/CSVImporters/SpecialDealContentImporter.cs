using EvdaFen.Data;
using System.Collections.Generic;
using SellaZo.Models.DB;
using UnityEngine;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports what each special deal or VIP level gives. The content type is kept in lower case
	/// ("specialdeal" or "vip"); the unlock names a product, look or other content and is stored
	/// as the database's unlock type and id. A product or look id that was not imported is logged
	/// and its row skipped.
	/// </summary>
	public class SpecialDealContentImporter : CsvImporter
	{
		private IDictionary<int, Product> ImportedProducts;
		private IDictionary<int, YouCustomization> ImportedYouCustomizations;

		public SpecialDealContentImporter(string csvFilename, IDictionary<int, Product> importedProducts, IDictionary<int, YouCustomization> importedYouCustomizations) : base(csvFilename)
		{
			ImportedProducts = importedProducts;
			ImportedYouCustomizations = importedYouCustomizations;
		}

		public override void Import()
		{
			var records = csvContext.Read<SpecialDealContentRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				string typeName;
				int unlockId;
				if (!ContentReference.Resolve(record.Type, ParseInt(record.UnlockId), ImportedProducts, ImportedYouCustomizations, out typeName, out unlockId))
				{
					Debug.LogError(string.Format("DealContent of deal {0}: {1} {2} not found", record.DealId, record.Type, record.UnlockId));
					continue;
				}

				var content = new SpecialDealContent
				{
					ContentTypeName = (record.ContentType ?? string.Empty).ToLower().Trim(),
					ContentDealId = ParseInt(record.DealId),
					UnlockType = typeName,
					UnlockId = unlockId,
					Quantity = ParseInt(record.Qty)
				};
				content.Create();
			}
		}
	}
}
