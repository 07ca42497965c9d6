/*
 * Reads the VIP level sheet and creates one VIPLevelConfig per row marked for import. Level,
 * points, extra keys, bundle level and extra gacha picks are parsed as integers; the bonus cells
 * go through Bonus, and Unlocked is true for any value above 0.
 */
using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the VIP levels: the points each needs and the bonuses it gives. An empty bonus
	/// cell is 0.
	/// </summary>
	public class VIPLevelConfigImporter : CsvImporter
	{
		public VIPLevelConfigImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<VipLevelConfigRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				// UserExtraMaxKeys and ExtraGachaPick sit among the bonuses but go through
				// ParseInt, not Bonus.
				var config = new VIPLevelConfig
				{
					VipLevelConfigId = ParseInt(record.VipLevelConfigId),
					VipLevel = ParseInt(record.VipLevel),
					RequirePoints = ParseInt(record.RequirePoints),
					DisplayName = record.DisplayName,
					FasterOrderTime = Bonus(record.FastOrderTime),
					IAPCurrencyBought = Bonus(record.IAP_CurrencyBought),
					CleanupBonus = Bonus(record.CleanupBonus),
					DesignPrice = Bonus(record.DesignPrice),
					RackTableCapacityPrices = Bonus(record.RackTableCapacityPrices),
					LookItemPrices = Bonus(record.LookItemPrices),
					SoldBonus = Bonus(record.SoldBonus),
					QuestReward_XP = Bonus(record.QuestReward_XP),
					TileWallPrices = Bonus(record.TileWallPrices),
					FurniturePrices = Bonus(record.FurniturePrices),
					UserExtraMaxKeys = ParseInt(record.UserExtraMaxKeys),
					FasterAssist = Bonus(record.FasterAssist),
					MoreAssist = Bonus(record.MoreAssist),
					Unlocked = ParseInt(record.Unlocked) > 0,
					BundleName = record.BundleName,
					BundleLevel = ParseInt(record.BundleLevel),
					ExtraGachaPick = ParseInt(record.ExtraGacha)
				};
				config.Create();
			}
		}

		/// <summary>
		/// Returns a double; a null or empty cell gives 0 without parsing, and any other text goes
		/// to ParseFloat.
		/// </summary>
		private double Bonus(string s)
		{
			return string.IsNullOrEmpty(s) ? 0 : ParseFloat(s);
		}
	}
}
