using EvdaFen.Data;
using System.Collections.Generic;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the dialog backgrounds. SlideBGList keeps them in file order, for the dialog
	/// import that names backgrounds by id or display name.
	/// </summary>
	public class SlideBGImporter : CsvImporter
	{
		public List<SlideBG> SlideBGList = new List<SlideBG>();

		public SlideBGImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<SlideBGRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var slideBG = new SlideBG
				{
					SlideBGId = ParseInt(record.SlideBGId),
					DisplayName = record.DisplayName,
					Level = ParseInt(record.Level),
					Gradient = ParseInt(record.Gradient)
				};
				slideBG.Create();
				SlideBGList.Add(slideBG);
			}
		}
	}
}
