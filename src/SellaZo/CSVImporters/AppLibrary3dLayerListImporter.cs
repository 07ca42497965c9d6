using System.Collections.Generic;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Reads the render queue of each 3D layer into Imported3dTextureLayerRenderQueue; nothing is
	/// written to the database.
	/// </summary>
	public class AppLibrary3dLayerListImporter : CsvImporter
	{
		public Dictionary<int, int> Imported3dTextureLayerRenderQueue = new Dictionary<int, int>();

		public AppLibrary3dLayerListImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<AppLibrary3dLayerListRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				Imported3dTextureLayerRenderQueue[ParseInt(record.AppLibrary3dLayerId)] = ParseInt(record.RenderQueue);
			}
		}
	}
}
