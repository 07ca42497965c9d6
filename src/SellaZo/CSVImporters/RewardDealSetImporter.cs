using EvdaFen.Data;
using System.Collections.Generic;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the reward deal sets, the rewards of the deal collector.
	/// </summary>
	public class RewardDealSetImporter : CsvImporter
	{
		/// <summary>
		/// The special deals imported before, keyed by deal id.
		/// </summary>
		private IDictionary<int, SpecialDeal> ImportedDeals;

		public RewardDealSetImporter(string csvFilename, IDictionary<int, SpecialDeal> importedDeals) : base(csvFilename)
		{
			ImportedDeals = importedDeals;
		}

		public override void Import()
		{
			var records = csvContext.Read<RewardDealSetRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var set = new RewardDealSet
				{
					RewardDealSetId = ParseInt(record.RewardDealSetId),
					DisplayName = record.DisplayName,
					RewardDealSetOrder = ParseInt(record.RewardDealSetOrder),
					RewardGem = ParseInt(record.RewardGem)
				};
				set.Create();
			}
		}
	}
}
