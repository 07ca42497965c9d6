namespace SellaZo.CSVImporters
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using LINQtoCSV;

	using EvdaFen.Data;
	using EvdaFen.IO;

	using SellaZo.Models.DB;

	using UnityEngine;

	/// <summary>
	/// The Expression Importer.
	/// </summary>
	public class ExpressionImporter : CsvImporter
	{
		/// <summary>
		/// Keyed by expression id; Add throws on a duplicate id, after that row was already created
		/// in the database.
		/// </summary>
		public IDictionary<int, Expression> ImportedExpressions;

		/// <summary>
		/// Manages a names-to-ids lookup table for quest events imported from AddQuestEventsV2.csv.
		/// </summary>
		private IDictionary<string, int> ImportedQuestEvent;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionImporter"/> class.
		/// </summary>
		/// <param name="csvFilename">
		/// The csv filename.
		/// </param>
		public ExpressionImporter(string csvFilename, IDictionary<string, int> importedQuestEvent)
			: base(csvFilename)
		{
			ImportedExpressions = new Dictionary<int, Expression>();
			ImportedQuestEvent = importedQuestEvent;
		}

		/// <summary>
		/// The import.
		/// </summary>
		public override void Import()
		{
			// Import
			var csvRecords = csvContext.Read<ExpressionRecord>(this.CsvFilePath, csvFileDescription);
			foreach (var record in csvRecords)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
				{
					continue;
				}

				var expression = new Expression
				{
					ExpressionId = ParseInt(record.ExpressionId),
					FaceAnimationAssetId = ParseInt(record.FaceAnimationAssetId),
					GemCost = ParseInt(record.GemCost),
					CoinCost = ParseInt(record.CoinCost),
					UnlockLevel = ParseInt(record.UnlockLevel),
					Name = record.Name,
					IsHidden = ParseInt(record.IsHidden) == 1,
				};

				// Reads the name of the quest event given in the row and assigns the appropriate pk.
				string questEventName = string.IsNullOrEmpty(record.QuestEvent) ? null : record.QuestEvent.Trim();
				if (!string.IsNullOrEmpty(questEventName))
				{
					// An unknown name resolves to 0, which is indistinguishable from no quest
					// event; it is reported through LogException but the row still imports.
					expression.QuestEventId = (!ImportedQuestEvent.ContainsKey(questEventName)) ? 0 : ImportedQuestEvent[questEventName];
					if (expression.QuestEventId == 0)
					{
						Debug.LogException(new Exception(string.Format("Expression id {0}, questEventName: {1} not Found, Please double check!", expression.ExpressionId, questEventName)));
					}
				}
				else
				{
					expression.QuestEventId = 0;
				}

				expression.Create();
				// Added only after Create, so a failed Create leaves the lookup consistent with
				// the database.
				ImportedExpressions.Add(expression.ExpressionId, expression);
			}
		}
	}
}
