/*
 * Reads achievement rows from the CSV and creates one Achievement record for each row marked for
 * import, converting the numeric columns with ParseInt.
 */
using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the achievements and the game event that counts towards each.
	/// </summary>
	public class AchievementImporter : CsvImporter
	{
		public AchievementImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<AchievementRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				// The import flag is case-insensitive: "y" or "Y" imports, while an empty or
				// missing flag skips the row.
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var row = new Achievement
				{
					AchievementId = ParseInt(record.Id),
					AchievementName = record.Name,
					Description = record.Description,
					ListOrder = ParseInt(record.ListOrder),
					GoogleAchievementIdStr = record.GoogleAchievementId,
					TriggerType = record.TriggerType,
					VariableN = ParseInt(record.VariableN)
				};
				// Create is called as each row is read, so when a later row throws, Create has
				// already run for the rows before it.
				row.Create();
			}
		}
	}
}
