using EvdaFen.Data;
using System.Collections.Generic;
using SellaZo.Models.DB;
using UnityEngine;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the quest tasks. ImportedTasks maps each task code to its row; the quest import
	/// sets the quest each task belongs to. A prerequisite task is named by its code, earlier in
	/// the file. A text task (type 9) names the dialog it plays in VariableX by its slideshow tag.
	/// </summary>
	public class TaskImporter : CsvImporter
	{
		private IDictionary<string, int> ImportedSlideshow;

		public IDictionary<string, Task> ImportedTasks = new Dictionary<string, Task>();

		public TaskImporter(string csvFilename, IDictionary<string, int> importedSlideshow) : base(csvFilename)
		{
			ImportedSlideshow = importedSlideshow;
		}

		public override void Import()
		{
			var records = csvContext.Read<TaskRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var task = new Task
				{
					TaskId = ParseInt(record.TaskId),
					Code = record.TaskCode.Trim(),
					TaskType = record.Type,
					VariableC = ParseInt(record.VariableC),
					VariableD = ParseInt(record.VariableD),
					VariableY = ParseInt(record.VariableY),
					VariableS = record.VariableS,
					VariableN = ParseInt(record.VariableN),
					VariableZ = ParseInt(record.VariableZ),
					SkipCostGem = ParseInt(record.SkipCostGem),
					Description = record.TaskDescription
				};

				if (task.TaskType == Task.Text && !string.IsNullOrEmpty(record.VariableX) && ImportedSlideshow.ContainsKey(record.VariableX.Trim()))
				{
					task.VariableX = ImportedSlideshow[record.VariableX.Trim()];
				}
				else
				{
					task.VariableX = ParseInt(record.VariableX);
				}

				// An unknown prerequisite code is logged and leaves the task without one.
				if (!string.IsNullOrEmpty(record.PrerequisiteTask))
				{
					Task prerequisite;
					if (ImportedTasks.TryGetValue(record.PrerequisiteTask.Trim(), out prerequisite))
						task.PrereqTaskId = prerequisite.TaskId;
					else
						Debug.LogError(string.Format("Task {0}: prerequisite task {1} not found", task.Code, record.PrerequisiteTask));
				}

				task.Create();
				ImportedTasks.Add(task.Code, task);
			}
		}
	}
}
