namespace SellaZo.CSVImporters
{
	using System.Collections.Generic;

	using LINQtoCSV;

	using EvdaFen.Data;
	using EvdaFen.IO;

	using SellaZo.Models.DB;

	using UnityEngine;
	using SellaZo.CSVImporters;

	/// <summary>
	/// The Feature Tag Importer.
	/// </summary>
	public class FeatureTagImporter : CsvImporter
	{
		/// <summary>
		/// Add throws on a repeated display name, which aborts the import after that tag was
		/// already created.
		/// </summary>
		private IDictionary<string, FeatureTag> _ImporterFeatureTag = new Dictionary<string, FeatureTag>();

		/// <summary>
		/// Initializes a new instance of the <see cref="FeatureTagImporter"/> class.
		/// </summary>
		/// <param name="csvFilename">The csv filename.</param>
		public FeatureTagImporter(string csvFilename)
			: base(csvFilename)
		{
		}

		/// <summary>
		/// The import.
		/// </summary>
		public override void Import()
		{
			// Import
			var csvRecords = csvContext.Read<FeatureTagRecord>(this.CsvFilePath, csvFileDescription);
			foreach (var record in csvRecords)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
				{
					continue;
				}
				FeatureTag tag = new FeatureTag
				{
					FeatureTagId = record.FeatureID,
					DisplayName = record.DisplayName,
				};

				tag.Create();

				_ImporterFeatureTag.Add(record.DisplayName, tag);

			}
		}
	}
}
