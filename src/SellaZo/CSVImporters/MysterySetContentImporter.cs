/*
 * Reads the mystery set content sheet and creates one MysterySetContent per row marked for import.
 * Each row's type name and id go through ContentReference.Resolve against the product and look
 * maps handed in, so those importers must have run first; the resolved type name and id, not the
 * raw cells, are what get stored.
 */
using EvdaFen.Data;
using System.Collections.Generic;
using SellaZo.Models.DB;
using UnityEngine;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports what each mystery set holds. A product or look id that was not imported is logged
	/// and its row skipped.
	/// </summary>
	public class MysterySetContentImporter : CsvImporter
	{
		/// <summary>
		/// Products by id, supplied by the caller and only read here.
		/// </summary>
		private IDictionary<int, Product> ImportedProducts;
		private IDictionary<int, YouCustomization> ImportedYouCustomizations;

		public MysterySetContentImporter(string csvFilename, IDictionary<int, Product> importedProducts, IDictionary<int, YouCustomization> importedYouCustomizations) : base(csvFilename)
		{
			ImportedProducts = importedProducts;
			ImportedYouCustomizations = importedYouCustomizations;
		}

		public override void Import()
		{
			var records = csvContext.Read<MysterySetContentRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				string typeName;
				int contentId;
				// The raw id cell is parsed before resolving; a false result logs the raw cells
				// and drops the row without writing anything.
				if (!ContentReference.Resolve(record.ContentTypeName, ParseInt(record.ContentId), ImportedProducts, ImportedYouCustomizations, out typeName, out contentId))
				{
					Debug.LogError(string.Format("MysterySetContent id {0}: {1} {2} not found", record.MysterySetContentId, record.ContentTypeName, record.ContentId));
					continue;
				}

				var content = new MysterySetContent
				{
					MysterySetContentId = ParseInt(record.MysterySetContentId),
					MysterySetId = ParseInt(record.MysterySetId),
					ContentTypeName = typeName,
					ContentId = contentId,
					TicketCost = ParseInt(record.TicketCost),
					Quantity = ParseInt(record.Quantity)
				};
				content.Create();
			}
		}
	}
}
