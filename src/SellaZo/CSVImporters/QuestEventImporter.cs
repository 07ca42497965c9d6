using EvdaFen.Data;
using System.Collections.Generic;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the quest events. importedQuestEvent maps each event name to its id, for the
	/// catalogue imports that name the event their rows belong to.
	/// </summary>
	public class QuestEventImporter : CsvImporter
	{
		public IDictionary<string, int> importedQuestEvent = new Dictionary<string, int>();

		public QuestEventImporter(string csvFilename) : base(csvFilename)
		{
		}

		public override void Import()
		{
			var records = csvContext.Read<QuestEventRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var questEvent = new QuestEvent
				{
					QuestEventId = ParseInt(record.QuestEventId),
					QuestEventName = record.QuestEventName.Trim(),
					Duration = string.IsNullOrEmpty(record.Duration) ? 0f : ParseFloat(record.Duration)
				};
				questEvent.Create();
				importedQuestEvent[questEvent.QuestEventName] = questEvent.QuestEventId;
			}
		}
	}
}
