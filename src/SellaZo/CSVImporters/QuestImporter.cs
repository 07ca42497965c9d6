/*
 * Reads the quest sheet in one pass, creating a Quest per row marked for import and resolving
 * names against the maps the constructor receives, so every one of those importers has to run
 * first. During the pass it also links up to three tasks to each quest by saving them with its id,
 * records quest codes and queues up to three prerequisite references. After the pass the queued
 * references are resolved against the gathered codes and written as QuestPrerequisite rows
 * numbered from 1.
 */
using EvdaFen.Data;
using System;
using System.Collections.Generic;
using SellaZo.Models.DB;
using UnityEngine;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the quests, their prerequisites and the tasks they own. Tasks, dialogs, owner and
	/// shopper are named by task code, slideshow tag and character name (a number is taken as an
	/// id); a prerequisite quest by its code or id. The unlock names a product, look, furniture,
	/// wallpaper, floor tile, pose, expression or occasion by id; an id that was not imported is
	/// logged and the quest unlocks nothing. QuestDict is keyed by quest id.
	/// </summary>
	public class QuestImporter : CsvImporter
	{
		/// <summary>
		/// Character ids by name; used for both the quest owner and the shopper.
		/// </summary>
		private IDictionary<string, int> ImportedCharacters;
		/// <summary>
		/// Task objects by task code; the same instances are changed and saved when a quest claims
		/// them.
		/// </summary>
		private IDictionary<string, Task> ImportedTasks;
		private IDictionary<string, int> ImportedSlideshow;
		private IDictionary<int, Furniture> ImportedFurnitures;
		private IDictionary<int, Product> ImportedProducts;
		private IDictionary<int, Wallpaper> ImportedWallpapers;
		private IDictionary<int, FloorTile> ImportedFloorTiles;
		private IDictionary<int, YouCustomization> ImportedYouCustomizations;
		private IDictionary<int, Pose> ImportedPoses;
		private IDictionary<int, Expression> ImportedExpressions;
		private IDictionary<int, Occasions> ImportedOccasions;
		private IDictionary<string, int> ImportedQuestEvent;

		/// <summary>
		/// Filled as quests are created; a repeated quest id makes Add throw after that quest was
		/// already created.
		/// </summary>
		public IDictionary<int, Quest> QuestDict = new Dictionary<int, Quest>();

		public QuestImporter(string csvFilename,
			IDictionary<string, int> importedCharacters,
			IDictionary<string, Task> importedTasks,
			IDictionary<string, int> importedSlideshow,
			IDictionary<int, Furniture> importedFurnitures,
			IDictionary<int, Product> importedProducts,
			IDictionary<int, Wallpaper> importedWallpapers,
			IDictionary<int, FloorTile> importedFloorTiles,
			IDictionary<int, YouCustomization> importedYouCustomizations,
			IDictionary<int, Pose> importedPoses,
			IDictionary<int, Expression> importedExpressions,
			IDictionary<int, Occasions> importedOccasions,
			IDictionary<string, int> importedQuestEvent) : base(csvFilename)
		{
			ImportedCharacters = importedCharacters;
			ImportedTasks = importedTasks;
			ImportedSlideshow = importedSlideshow;
			ImportedFurnitures = importedFurnitures;
			ImportedProducts = importedProducts;
			ImportedWallpapers = importedWallpapers;
			ImportedFloorTiles = importedFloorTiles;
			ImportedYouCustomizations = importedYouCustomizations;
			ImportedPoses = importedPoses;
			ImportedExpressions = importedExpressions;
			ImportedOccasions = importedOccasions;
			ImportedQuestEvent = importedQuestEvent;
		}

		public override void Import()
		{
			var records = csvContext.Read<QuestRecord>(CsvFilePath, csvFileDescription);
			// Trimmed quest code to quest id; a later row with the same code overwrites the
			// earlier one.
			var codes = new Dictionary<string, int>();
			var prerequisites = new List<KeyValuePair<int, string>>();

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				// Dates use Convert.ToDateTime, so they follow the current culture and text it
				// cannot read throws; a blank date becomes DateTime.MinValue and a blank duration
				// 0.
				var quest = new Quest
				{
					QuestId = ParseInt(record.QuestId),
					Code = record.QuestCode,
					RequiredLevel = ParseInt(record.RequiredLevel),
					MinVipLevel = ParseInt(record.MinVipLevel),
					MaxVipLevel = ParseInt(record.MaxVipLevel),
					MinDays = ParseInt(record.MinDays),
					MaxDays = ParseInt(record.MaxDays),
					RewardGem = ParseInt(record.RewardGem),
					RewardCoin = ParseInt(record.RewardCoin),
					RewardTickets = ParseInt(record.RewardTickets),
					RewardXp = ParseInt(record.RewardXP),
					Title = record.QuestTitle,
					Description = record.QuestDescription,
					Hashtags = record.Hashtag,
					OpenDialogId = Lookup(ImportedSlideshow, record.OpenDialogSlideshowId, "dialog"),
					CloseDialogId = Lookup(ImportedSlideshow, record.CloseDialogSlideshowId, "dialog"),
					QuestOwnerId = Lookup(ImportedCharacters, record.QuestOwner, "character"),
					BoutiqueId = ParseInt(record.BoutiqueId),
					StartTime = string.IsNullOrEmpty(record.StartTime) ? DateTime.MinValue : Convert.ToDateTime(record.StartTime),
					EndTime = string.IsNullOrEmpty(record.EndTime) ? DateTime.MinValue : Convert.ToDateTime(record.EndTime),
					Duration = string.IsNullOrEmpty(record.Duration) ? 0f : ParseFloat(record.Duration),
					ShowRewardItem = ParseInt(record.ShowRewardItem) > 0,
					ShopperAction = ParseInt(record.ShopperAction),
					ShopperId = Lookup(ImportedCharacters, record.ShopperId, "character"),
					ShopperBoutiqueId = ParseInt(record.ShopperBoutiqueId),
					ShopperDuration = string.IsNullOrEmpty(record.ShopperDuration) ? 0f : ParseFloat(record.ShopperDuration),
					ShopperEndDate = string.IsNullOrEmpty(record.ShopperEndDate) ? DateTime.MinValue : Convert.ToDateTime(record.ShopperEndDate)
				};

				// The unlock id cell is parsed even when the type is blank, but SetUnlock then
				// ignores it.
				SetUnlock(quest, record.UnlockType, ParseInt(record.UnlockID));

				// An unknown quest event name stores 0 and logs, so the row is still saved.
				string questEventName = string.IsNullOrEmpty(record.QuestEvent) ? null : record.QuestEvent.Trim();
				// A blank QuestEvent cell leaves QuestEventId unset; an event name that maps to 0
				// logs just like a missing one.
				if (!string.IsNullOrEmpty(questEventName))
				{
					quest.QuestEventId = ImportedQuestEvent.ContainsKey(questEventName) ? ImportedQuestEvent[questEventName] : 0;
					if (quest.QuestEventId == 0)
					{
						Debug.LogException(new Exception(string.Format("Quest id {0}, questEventName: {1} not Found, Please double check!", quest.QuestId, questEventName)));
					}
				}

				quest.Create();
				QuestDict.Add(quest.QuestId, quest);
				// Codes are stored trimmed, matching the trimmed prerequisite text looked up
				// later.
				if (!string.IsNullOrEmpty(quest.Code))
					codes[quest.Code.Trim()] = quest.QuestId;

				foreach (var taskCode in new[] { record.Task1, record.Task2, record.Task3 })
				{
					if (string.IsNullOrEmpty(taskCode))
						continue;
					Task task;
					// A task named by two quests ends up with the id of whichever quest comes
					// later in the file, since each claim saves over the last.
					if (ImportedTasks.TryGetValue(taskCode.Trim(), out task))
					{
						task.QuestId = quest.QuestId;
						task.Save();
					}
					else
					{
						Debug.LogError(string.Format("Quest {0}: task {1} not found", quest.QuestId, taskCode));
					}
				}

				foreach (var prerequisite in new[] { record.PrerequistieQuest1, record.PrerequistieQuest2, record.PrerequistieQuest3 })
				{
					// Only text is queued here; nothing is checked until every row has been read.
					if (!string.IsNullOrEmpty(prerequisite))
						prerequisites.Add(new KeyValuePair<int, string>(quest.QuestId, prerequisite.Trim()));
				}
			}

			// Prerequisites are written once every quest code is known, so a quest may need one
			// further down the file.
			int prerequisiteId = 0;
			foreach (var pair in prerequisites)
			{
				int requiredQuestId;
				// A code is tried first and a number only after, so if a quest with code "7" has
				// id 12, the reference "7" resolves to 12 rather than 7. A value matching neither
				// is logged and skipped.
				if (!codes.TryGetValue(pair.Value, out requiredQuestId) && !int.TryParse(pair.Value, out requiredQuestId))
				{
					Debug.LogError(string.Format("Quest {0}: prerequisite quest {1} not found", pair.Key, pair.Value));
					continue;
				}
				// Ids count only the rows written, so if the second of three queued references
				// fails, the two rows written get ids 1 and 2.
				var questPrerequisite = new QuestPrerequisite
				{
					QuestPrerequisiteId = ++prerequisiteId,
					QuestId = pair.Key,
					PreType = QuestPrerequisite.TypeQuest,
					PreValue = requiredQuestId
				};
				questPrerequisite.Create();
			}
		}

		/// <summary>
		/// A name found in the map gives its id, a number is taken as the id; an empty cell gives
		/// 0 and anything else is logged and gives 0.
		/// </summary>
		private int Lookup(IDictionary<string, int> map, string name, string what)
		{
			// A blank cell means no reference and is not logged.
			if (string.IsNullOrEmpty(name))
				return 0;
			int id;
			// The map is tried first with the trimmed name; otherwise a plain integer is taken as
			// the id without checking the map, so "42" gives 42 even if no entry has id 42.
			if (map.TryGetValue(name.Trim(), out id) || int.TryParse(name, out id))
				return id;
			Debug.LogError(string.Format("Quest import: {0} {1} not found", what, name));
			return 0;
		}

		/// <summary>
		/// Resets the unlock to none first, so every failure path leaves NotSpecified and 0.
		/// ContentReference.Resolve turns the sheet's type and id into a stored type name and id;
		/// for furniture, wallpaper, floor tile, pose, expression and occasion this method also
		/// checks the raw id against the matching map. Other resolved types are accepted as Resolve
		/// returns them.
		/// </summary>
		private void SetUnlock(Quest quest, string type, int id)
		{
			quest.UnlockType = UserUnlockItem.NotSpecified;
			quest.UnlockId = 0;
			if (string.IsNullOrEmpty(type))
				return;

			string typeName;
			int unlockId;
			bool found = ContentReference.Resolve(type, id, ImportedProducts, ImportedYouCustomizations, out typeName, out unlockId);
			if (found)
			{
				switch (typeName)
				{
					// The switch tests the id read from the sheet, not the unlockId that Resolve
					// returned.
					case UserUnlockItem.Furniture: found = ImportedFurnitures.ContainsKey(id); break;
					case UserUnlockItem.Wallpaper: found = ImportedWallpapers.ContainsKey(id); break;
					case UserUnlockItem.FloorTile: found = ImportedFloorTiles.ContainsKey(id); break;
					case UserUnlockItem.Pose: found = ImportedPoses.ContainsKey(id); break;
					case UserUnlockItem.Expression: found = ImportedExpressions.ContainsKey(id); break;
					case UserUnlockItem.Occasion: found = ImportedOccasions.ContainsKey(id); break;
				}
			}
			// A failed unlock is logged and the quest is still created with no unlock.
			if (!found)
			{
				Debug.LogError(string.Format("Quest {0}: unlock {1} {2} not found", quest.QuestId, type, id));
				return;
			}
			quest.UnlockType = typeName;
			quest.UnlockId = unlockId;
		}
	}
}
