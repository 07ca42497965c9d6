namespace SellaZo.CSVImporters
{
	using LINQtoCSV;

	using EvdaFen.Data;
	using EvdaFen.IO;

	using SellaZo.Models.DB;

	using UnityEngine;
	using SellaZo.CSVImporters;

	/// <summary>
	/// The Country Bundle Level Importer.
	/// </summary>
	public class CountryBundleLevelImporter : CsvImporter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CountryBundleLevelImporter"/> class.
		/// </summary>
		/// <param name="csvFilename">The csv filename.</param>
		public CountryBundleLevelImporter(string csvFilename)
			: base(csvFilename)
		{
		}

		/// <summary>
		/// The import.
		/// </summary>
		public override void Import()
		{
			// Import
			var csvRecords = csvContext.Read<CountryBundleLevelRecord>(this.CsvFilePath, csvFileDescription);
			foreach (var record in csvRecords)
			{
				// Rows without a country code are skipped as well as those not marked "Y"; unlike
				// some importers the flag is not trimmed.
				if (record.Import == null || record.Import.ToUpper() != "Y" || record.CountryCode == null)
				{
					continue;
				}
				CountryBundleLevel cbl = new CountryBundleLevel();
				cbl.CountryCode	 = record.CountryCode;
				// A blank level becomes 0; a non-numeric one throws through ParseInt and ends the
				// import.
				cbl.BundleLevelAhead = ParseInt(record.BundleLevelAhead);
				cbl.Create();
			}
		}
	}
}
