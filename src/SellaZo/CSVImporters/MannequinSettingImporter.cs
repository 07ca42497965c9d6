using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports what the mannequins on each furniture piece show; the ids are given by the database.
	/// </summary>
	public class MannequinSettingImporter : CsvImporter
	{
		public MannequinSettingImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<MannequinSettingRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var row = new MannequinSetting
				{
					FurnitureId = ParseInt(record.FurnitureId),
					ListType = record.ListType,
					DefinitionType = record.DefinitionType,
					DefinitionId = ParseInt(record.DefinitionId)
				};
				row.Create();
			}
		}
	}
}
