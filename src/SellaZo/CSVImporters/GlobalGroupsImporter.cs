/*
 * Reads the global groups sheet and passes one GlobalGroup per row marked for import to Create;
 * nothing is kept in memory afterwards.
 */
using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the global groups marked "Y"; GameBrowser is set by a "1".
	/// </summary>
	public class GlobalGroupsImporter : CsvImporter
	{
		public GlobalGroupsImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<GlobalGroupsRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				// Only an Import cell of "Y" or "y" passes; a null cell, blanks around the letter
				// or any other text skip the row.
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var globalGroup = new GlobalGroup
				{
					GlobalGroupId = ParseInt(record.ID),
					GameBrowser = record.GameBrowser == "1",
					Title = record.Title,
					Url = record.URL,
					Country1 = record.Country1,
					Country2 = record.Country2,
					Country3 = record.Country3,
					Country4 = record.Country4
				};
				globalGroup.Create();
			}
		}
	}
}
