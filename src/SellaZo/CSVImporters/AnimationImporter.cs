using EvdaFen.Data;
using System.Collections.Generic;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the animations. ImportedAnimationIds maps each animation name to its asset
	/// library animation id, for the dialog slides that name their face and body animations.
	/// </summary>
	public class AnimationImporter : CsvImporter
	{
		public IDictionary<string, int> ImportedAnimationIds = new Dictionary<string, int>();

		public AnimationImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<AnimationRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var animation = new Animation
				{
					AnimationId = ParseInt(record.AnimationId),
					AssetLibraryAnimationId = ParseInt(record.AssetLibraryAnimationId),
					AnimationName = record.AnimationName
				};
				animation.Create();
				ImportedAnimationIds[animation.AnimationName] = animation.AssetLibraryAnimationId;
			}
		}
	}
}
