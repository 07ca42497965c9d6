using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports key-value settings into the general config table; the ids are given by the database.
	/// </summary>
	public class GeneralConfigImporter : CsvImporter
	{
		public GeneralConfigImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<GeneralConfigRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var row = new GeneralConfig
				{
					Key = record.Key,
					Value = record.Value
				};
				row.Create();
			}
		}
	}
}
