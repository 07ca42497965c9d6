/*
 * Reads the style groups sheet and passes one StyleGroup per row marked for import to Create;
 * nothing is kept in memory afterwards.
 */
using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the style groups marked "Y"; GameBrowser is set by a "1".
	/// </summary>
	public class StyleGroupsImporter : CsvImporter
	{
		public StyleGroupsImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<StyleGroupsRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				// Only an Import cell of "Y" or "y" passes; a null cell, blanks around the letter
				// or any other text skip the row.
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var styleGroup = new StyleGroup
				{
					StyleGroupId = ParseInt(record.ID),
					GameBrowser = record.GameBrowser == "1",
					Title = record.Title,
					Url = record.URL,
					Country1 = record.Country1,
					Country2 = record.Country2,
					Country3 = record.Country3,
					Country4 = record.Country4
				};
				styleGroup.Create();
			}
		}
	}
}
