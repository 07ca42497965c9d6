/*
 * Reads the manufacturer sheet and creates one Manufacturer per row marked for import, copying the
 * names as text and parsing the id, order and unlock level.
 */
using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the furniture manufacturers.
	/// </summary>
	public class ManufacturerImporter : CsvImporter
	{
		public ManufacturerImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<ManufacturerRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				// Rows whose Import cell is not "Y", in any case, are skipped.
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var row = new Manufacturer
				{
					ManufacturerId = ParseInt(record.ManufacturerId),
					DisplayName = record.DisplayName,
					SpriteName = record.SpriteName,
					Order = ParseInt(record.Order),
					UnlockLevel = ParseInt(record.UnlockLevel)
				};
				row.Create();
			}
		}
	}
}
