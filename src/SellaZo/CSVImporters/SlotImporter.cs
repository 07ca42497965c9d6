/*
 * Reads the slot sheet and creates one Slot per row marked for import, with its boutique, unlock
 * level and coin and gem unlock costs.
 */
using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the stock slots of each boutique with their unlock costs.
	/// </summary>
	public class SlotImporter : CsvImporter
	{
		public SlotImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<SlotRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				// The cost values come from the record fields SlotUnlockCoinCost and
				// SlotUnlockGemCost but are stored as UnlockCoinCost and UnlockGemCost.
				var row = new Slot
				{
					SlotId = ParseInt(record.SlotId),
					BoutiqueId = ParseInt(record.BoutiqueId),
					UnlockLevel = ParseInt(record.UnlockLevel),
					UnlockCoinCost = ParseInt(record.SlotUnlockCoinCost),
					UnlockGemCost = ParseInt(record.SlotUnlockGemCost)
				};
				row.Create();
			}
		}
	}
}
