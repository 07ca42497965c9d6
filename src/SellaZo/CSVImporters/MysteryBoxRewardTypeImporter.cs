/*
 * Reads the reward type sheet and creates one MysteryBoxRewardType per row marked for import, with
 * its name and integer draw weight.
 */
using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the mystery box reward types with their draw weights.
	/// </summary>
	public class MysteryBoxRewardTypeImporter : CsvImporter
	{
		public MysteryBoxRewardTypeImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<MysteryBoxRewardTypeRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				// Rows whose Import cell is not "Y", in any case, are skipped and get no id.
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var rewardType = new MysteryBoxRewardType
				{
					MysteryBoxRewardTypeId = ParseInt(record.Id),
					Name = record.Name,
					Weight = ParseInt(record.Weight)
				};
				rewardType.Create();
			}
		}
	}
}
