using System.Collections.Generic;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Reads the layers of each 3D texture, in file order, into Imported3dTextureLayers; nothing
	/// is written to the database.
	/// </summary>
	public class AppLibrary3dTextureLayerImporter : CsvImporter
	{
		public Dictionary<int, List<int>> Imported3dTextureLayers = new Dictionary<int, List<int>>();

		public AppLibrary3dTextureLayerImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<AppLibrary3dTextureLayerRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				if (!Imported3dTextureLayers.ContainsKey(record.AppLibrary3dTextureId))
					Imported3dTextureLayers.Add(record.AppLibrary3dTextureId, new List<int>());
				Imported3dTextureLayers[record.AppLibrary3dTextureId].Add(record.AppLibrary3dLayerId);
			}
		}
	}
}
