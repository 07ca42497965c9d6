using EvdaFen.Data;
using System;
using System.Collections.Generic;
using SellaZo.Models.DB;
using UnityEngine;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the mystery sets. The reward names a product, look or other content and is stored
	/// as the database's content type and id; a product or look id that was not imported is
	/// logged and the set keeps no reward content. Empty start and end times stay
	/// DateTime.MinValue, the value the set reads as "not time limited".
	/// </summary>
	public class MysterySetImporter : CsvImporter
	{
		private IDictionary<int, Product> ImportedProducts;
		private IDictionary<int, YouCustomization> ImportedYouCustomizations;

		public MysterySetImporter(string csvFilename, IDictionary<int, Product> importedProducts, IDictionary<int, YouCustomization> importedYouCustomizations) : base(csvFilename)
		{
			ImportedProducts = importedProducts;
			ImportedYouCustomizations = importedYouCustomizations;
		}

		public override void Import()
		{
			var records = csvContext.Read<MysterySetRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var mysterySet = new MysterySet
				{
					MysterySetId = ParseInt(record.MysterySetId),
					DisplayName = record.DisplayName,
					StartTime = string.IsNullOrEmpty(record.StartTime) ? DateTime.MinValue : Convert.ToDateTime(record.StartTime),
					EndTime = string.IsNullOrEmpty(record.EndTime) ? DateTime.MinValue : Convert.ToDateTime(record.EndTime),
					Duration = string.IsNullOrEmpty(record.Duration) ? 0f : ParseFloat(record.Duration),
					RequiredQuestId = ParseInt(record.RequiredQuestId),
					UnlockLevel = ParseInt(record.UnlockLevel),
					Weight = ParseInt(record.Weight),
					RewardGem = ParseInt(record.RewardGem),
					RewardContentTypeName = string.Empty
				};

				if (!string.IsNullOrEmpty(record.RewardContentTypeName))
				{
					string typeName;
					int contentId;
					if (ContentReference.Resolve(record.RewardContentTypeName, ParseInt(record.RewardContentId), ImportedProducts, ImportedYouCustomizations, out typeName, out contentId))
					{
						mysterySet.RewardContentTypeName = typeName;
						mysterySet.RewardContentId = contentId;
					}
					else
					{
						Debug.LogError(string.Format("MysterySet id {0}: reward {1} {2} not found", mysterySet.MysterySetId, record.RewardContentTypeName, record.RewardContentId));
					}
				}

				mysterySet.Create();
			}
		}
	}
}
