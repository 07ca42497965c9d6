using System.Collections.Generic;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Reads the layers of each 3D template, in file order, into Imported3dTemplateLayerLayers; nothing
	/// is written to the database.
	/// </summary>
	public class AppLibrary3dTemplateLayerImporter : CsvImporter
	{
		public Dictionary<int, List<int>> Imported3dTemplateLayerLayers = new Dictionary<int, List<int>>();

		public AppLibrary3dTemplateLayerImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<AppLibrary3dTemplateLayerRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				if (!Imported3dTemplateLayerLayers.ContainsKey(record.AppLibrary3dTemplateId))
					Imported3dTemplateLayerLayers.Add(record.AppLibrary3dTemplateId, new List<int>());
				Imported3dTemplateLayerLayers[record.AppLibrary3dTemplateId].Add(record.AppLibrary3dLayerId);
			}
		}
	}
}
