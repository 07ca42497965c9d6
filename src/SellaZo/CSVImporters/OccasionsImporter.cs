/*
 * Reads the occasions sheet, creates one Occasions row per line marked for import and keeps each
 * in ImportedOccasions, whose shape matches what QuestImporter takes to check occasion unlocks.
 */
using EvdaFen.Data;
using System.Collections.Generic;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the occasions customers dress for. ImportedOccasions is keyed by occasion id.
	/// </summary>
	public class OccasionsImporter : CsvImporter
	{
		public IDictionary<int, Occasions> ImportedOccasions = new Dictionary<int, Occasions>();

		public OccasionsImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<OccasionsRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				// StartsDeactivated is true for any value above 0, so "2" also starts the occasion
				// deactivated.
				var occasion = new Occasions
				{
					OccasionId = ParseInt(record.OccasionID),
					OccasionName = record.OccasionName,
					Level = ParseInt(record.Level),
					StartsDeactivated = ParseInt(record.StartsDeactivated) > 0,
					BoutiqueId = ParseInt(record.BoutiqueId),
					Weight = ParseInt(record.Weight),
					OccasionRewardfactor = ParseInt(record.OccasionRewardFactor),
					IconRGB = record.IconRGB
				};
				occasion.Create();
				// Dictionary.Add throws on a repeated occasion id, which stops the import after
				// that row was already created.
				ImportedOccasions.Add(occasion.OccasionId, occasion);
			}
		}
	}
}
