using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the art team's test assets; the ids are given by the database.
	/// </summary>
	public class TestAssetImporter : CsvImporter
	{
		public TestAssetImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<TestAssetRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var row = new TestAsset
				{
					ItemId = ParseInt(record.ItemId),
					AssetType = record.AssetType
				};
				row.Create();
			}
		}
	}
}
