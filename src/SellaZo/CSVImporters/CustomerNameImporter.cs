namespace SellaZo.CSVImporters
{
	using LINQtoCSV;

	using EvdaFen.Data;
	using EvdaFen.IO;

	using SellaZo.Models.DB;

	using UnityEngine;
	using SellaZo.CSVImporters;

	/// <summary>
	/// The Customer Name Importer.
	/// </summary>
	public class CustomerNameImporter : CsvImporter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CustomerNameImporter"/> class.
		/// </summary>
		/// <param name="csvFilename">The csv filename.</param>
		public CustomerNameImporter(string csvFilename)
			: base(csvFilename)
		{
		}

		/// <summary>
		/// The import.
		/// </summary>
		public override void Import()
		{
			// Import
			var csvRecords = csvContext.Read<CustomerNameRecord>(this.CsvFilePath, csvFileDescription);
			foreach (var record in csvRecords)
			{
				// The flag is compared untrimmed, so "Y " is treated as not imported.
				if (record.Import == null || record.Import.ToUpper() != "Y")
				{
					continue;
				}
				// A blank id becomes 0, so several blank-id rows all try to create id 0.
				CustomerName cn = new CustomerName
				{
					CustomerNameId = ParseInt(record.CustomerNameId),
					Name = record.CustomerName,
				};
				cn.Create();
			}
		}
	}
}
