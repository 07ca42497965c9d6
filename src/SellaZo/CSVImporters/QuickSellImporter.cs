using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the gem prices for selling out stock at once, by the seconds it would still take.
	/// </summary>
	public class QuickSellImporter : CsvImporter
	{
		public QuickSellImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<QuickSellRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var row = new QuickSell
				{
					QuickSellId = ParseInt(record.QuickSellId),
					EstimateSecondsLeft = ParseInt(record.EstimateSoldOutTime),
					RequiredGem = ParseInt(record.RequiredGem)
				};
				row.Create();
			}
		}
	}
}
