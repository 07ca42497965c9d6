using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the gem prices for rushing an order, by the seconds it still has to wait.
	/// </summary>
	public class RushSlotImporter : CsvImporter
	{
		public RushSlotImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<RushSlotRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var row = new RushSlot
				{
					RushSlotId = ParseInt(record.RushSlotId),
					SecondsLeft = ParseInt(record.Time),
					RequiredGem = ParseInt(record.RequiredGem)
				};
				row.Create();
			}
		}
	}
}
