/*
 * Copies each CSV row marked for import into an AppLibrary3DLayerConflict record holding its id
 * and the two layer ids. Unlike the other importers, it assigns the ids as read, without ParseInt.
 */
using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the pairs of 3D layers that cannot be worn together.
	/// </summary>
	public class AppLibrary3dLayerConflictImporter : CsvImporter
	{
		public AppLibrary3dLayerConflictImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<AppLibrary3dLayerConflictRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				// Same flag rule as the other importers: only "Y", in either case, imports the
				// row.
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var row = new AppLibrary3DLayerConflict
				{
					AppLibrary3DLayerConflictId = record.AppLibrary3dLayerConflictId,
					AppLibrary3DLayer1Id = record.AppLibrary3dLayer1Id,
					AppLibrary3DLayer2Id = record.AppLibrary3dLayer2Id
				};
				row.Create();
			}
		}
	}
}
