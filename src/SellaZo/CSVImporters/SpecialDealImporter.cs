/*
 * Reads the special deal sheet, creates one SpecialDeal per row marked for import and keeps each
 * in ImportedDeals. Most cells are parsed as integers; P is parsed as a float, and the seasonal
 * times and USD price stay as text.
 */
using EvdaFen.Data;
using System.Collections.Generic;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the special deals. ImportedDeals is keyed by deal id. The seasonal times are kept
	/// as the text of the sheet.
	/// </summary>
	public class SpecialDealImporter : CsvImporter
	{
		/// <summary>
		/// Filled in file order; a repeated deal id makes Add throw after that deal was created.
		/// </summary>
		public IDictionary<int, SpecialDeal> ImportedDeals = new Dictionary<int, SpecialDeal>();

		public SpecialDealImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<SpecialDealRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				// A blank P cell becomes 0 without parsing; every other numeric cell goes straight
				// to ParseInt.
				var deal = new SpecialDeal
				{
					SpecialDealId = ParseInt(record.DealID),
					DealName = record.DealName,
					Sku = record.SKU,
					DealType = record.Type,
					MinBundleLevel = ParseInt(record.MinBundleLevel),
					TriggerQuestId = ParseInt(record.TriggerQuestId),
					SeasonalStartTimeStr = record.SeasonalStartDateTime,
					SeasonalEndTimeStr = record.SeasonalEndDateTime,
					SeasonalMinLevel = ParseInt(record.SeasonalMinLevelShow),
					VariableT = ParseInt(record.T),
					VariableP = string.IsNullOrEmpty(record.P) ? 0f : ParseFloat(record.P),
					VariableN = ParseInt(record.N),
					VariableM = ParseInt(record.M),
					CoinGain = ParseInt(record.Coins),
					GemGain = ParseInt(record.Gems),
					USDCost = record.USD,
					VipPoint = ParseInt(record.VipPoint)
				};
				deal.Create();
				ImportedDeals.Add(deal.SpecialDealId, deal);
			}
		}
	}
}
