/*
 * Reads the level sheet and creates one LevelConfig per row marked for import, turning each
 * numeric cell into a number on the way; rows are written in file order as they are read.
 */
using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the player levels: the XP each needs and the rewards for reaching it.
	/// </summary>
	public class LevelConfigImporter : CsvImporter
	{
		public LevelConfigImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<LevelConfigRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				// An Import cell other than "Y", in any case, skips the row before any of its
				// cells is parsed.
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				// ChallengeCashMultiplier is the only cell checked for emptiness here; a blank
				// cell gives 0 without calling ParseFloat.
				var row = new LevelConfig
				{
					UserLevel = ParseInt(record.UserLevel),
					RequireXp = ParseInt(record.RequireXp),
					RewardCoin = ParseInt(record.RewardCoin),
					RewardGem = ParseInt(record.RewardGem),
					CustomersPerMinute = ParseInt(record.CustomersPerMinute),
					LevelUpMessage = record.LevelUpMessage,
					MaxViewsPerSession = ParseInt(record.MaxViewsPerSession),
					VideoCashReward = ParseInt(record.VideoCashReward),
					VideoGemReward = ParseInt(record.VideoGemReward),
					MaxAssistCap = ParseInt(record.MaxAssistCap),
					ChallengeCashMultiplier = string.IsNullOrEmpty(record.ChallengeCashMultiplier) ? 0f : ParseFloat(record.ChallengeCashMultiplier),
					BaseVoteCash = ParseInt(record.BaseVoteCash)
				};
				row.Create();
			}
		}
	}
}
