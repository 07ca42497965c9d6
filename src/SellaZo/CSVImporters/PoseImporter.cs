/*
 * Reads pose rows from the CSV, skips those not flagged "Y", saves each remaining row as a pose
 * and records it in ImportedPoses. A row's quest event name is looked up in the map passed to the
 * constructor, so that map must be filled before Import runs.
 */
using EvdaFen.Data;
using System;
using System.Collections.Generic;
using SellaZo.Models.DB;
using UnityEngine;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the poses, in the same way as the expression import. ImportedPoses is keyed by
	/// pose id.
	/// </summary>
	public class PoseImporter : CsvImporter
	{
		private IDictionary<string, int> ImportedQuestEvent;

		public IDictionary<int, Pose> ImportedPoses = new Dictionary<int, Pose>();

		public PoseImporter(string csvFilename, IDictionary<string, int> importedQuestEvent) : base(csvFilename)
		{
			ImportedQuestEvent = importedQuestEvent;
		}

		public override void Import()
		{
			var records = csvContext.Read<PoseRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				// The check ignores case, so "y" passes; a missing flag or any other value skips
				// the row.
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var pose = new Pose
				{
					PoseId = ParseInt(record.PoseId),
					BodyAnimationAssetId = ParseInt(record.BodyAnimationAssetId),
					GemCost = ParseInt(record.GemCost),
					CoinCost = ParseInt(record.CoinCost),
					UnlockLevel = ParseInt(record.UnlockLevel),
					Name = record.Name,
					IsHidden = ParseInt(record.IsHidden) == 1
				};

				// An unknown quest event name stores 0 and logs, so the row is still saved.
				string questEventName = string.IsNullOrEmpty(record.QuestEvent) ? null : record.QuestEvent.Trim();
				if (!string.IsNullOrEmpty(questEventName))
				{
					pose.QuestEventId = ImportedQuestEvent.ContainsKey(questEventName) ? ImportedQuestEvent[questEventName] : 0;
					// A name that maps to id 0 is treated the same as one that is missing and is
					// logged.
					if (pose.QuestEventId == 0)
					{
						Debug.LogException(new Exception(string.Format("Pose id {0}, questEventName: {1} not Found, Please double check!", pose.PoseId, questEventName)));
					}
				}

				pose.Create();
				// Add throws on a repeated pose id, after Create has already saved that row.
				ImportedPoses.Add(pose.PoseId, pose);
			}
		}
	}
}
