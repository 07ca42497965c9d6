/*
 * Reads character rows from the CSV, validates each row marked Y, creates a Character entity from
 * it and records the result in two in-memory lookups. ImportedCharacters maps both the name and
 * the display name to the id, which is the form CharacterOutfitImporter takes. CharacterDict keeps
 * the entity itself by id. InsertQuestID uses CharacterDict to attach quest ids, so it must be
 * called after Import on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvdaFen.Data;
using SellaZo.Models.DB;
using UnityEngine;

namespace SellaZo.CSVImporters
{
	public class CharacterImporter : CsvImporter
	{	
		/// <summary>
		/// Id of the row being processed; it is set before Validate, which reads it from here
		/// instead of taking it as an argument.
		/// </summary>
		private int characterId;
		private IDictionary<string, int> _ImportedCharacters = new Dictionary<string, int>();
		public IDictionary<int, Character> CharacterDict = new Dictionary<int, Character>();

		public CharacterImporter(string csvFilename) : base(csvFilename)
		{
		}

		public IDictionary<string, int> ImportedCharacters
		{
			get
			{
				return _ImportedCharacters;
			}
		}

		public override void Import()
		{	
			var records = csvContext.Read<CharacterRecord>(CsvFilePath, csvFileDescription);
			foreach (var record in records)
			{
				// Skip the ones that are not to be imported
				if (record.Import == null || record.Import.ToUpper() != "Y")
				   continue;

				characterId = ParseInt(record.CharacterId);
				// Validate throws ArgumentException, and nothing here catches it, so one bad row
				// ends the import while the rows before it stay created.
				Validate(record);

				int spawnLevel;
				int waitAnimationIndex;
				int thinkAnimationIndex = 0;

				// TryParse leaves 0 in its out value when the text is null or not a number, so
				// these three fields default to 0 instead of failing.
				int.TryParse(record.SpawnLevel, out spawnLevel);
				int.TryParse(record.WaitAnimationIndex, out waitAnimationIndex);
				int.TryParse(record.ThinkAnimationIndex, out thinkAnimationIndex);

				// Missing chance and reward columns are replaced with "0" before parsing, so a
				// blank CashChance yields 0.
				var character = new Character
				{
					CharacterId 			 = characterId,
					CharacterType            = record.CharacterType,

					Name					 = record.CharacterName,
					DisplayName              = record.CharacterDisplayName,
					Gender                   = record.CharacterSex,
					                         
					UnlockLevel              = ParseInt(record.UnlockLevel),

					WaitAnimationIndex       = waitAnimationIndex,
					ThinkAnimationIndex      = thinkAnimationIndex,

					SpawnLevel               = spawnLevel,

					BoutiqueId               = ParseInt(record.BoutiqueId),
					SpawnWeight              = ParseInt(record.SpawnWeight),
					AssistWeight             = ParseInt(record.AssistWeight),
					StartDeactivated         = (ParseInt(record.StartDeactivated) > 0) ? true : false,

					CashChance               = ParseFloat((record.CashChance == null) ? "0" : record.CashChance),
					GemChance                = ParseFloat((record.GemChance == null) ? "0" : record.GemChance),
					TicketChance             = ParseFloat((record.TicketChance == null) ? "0" : record.TicketChance),
					XPChance                 = ParseFloat((record.XPChance == null) ? "0" : record.XPChance),
					RewardFactor             = ParseFloat((record.RewardFactor == null) ? "0" : record.RewardFactor),

					PreferredOccasionChance  = ParseFloat((record.PreferredOccasionChance == null) ? "0" : record.PreferredOccasionChance),
					Occasion1                = ParseInt(record.Occasion1),
					Weight1                  = ParseInt(record.Weight1),
					Occasion2                = ParseInt(record.Occasion2),
					Weight2                  = ParseInt(record.Weight2),
					Occasion3                = ParseInt(record.Occasion3),
					Weight3                  = ParseInt(record.Weight3),
					Occasion4                = ParseInt(record.Occasion4),
					Weight4                  = ParseInt(record.Weight4),
					Occasion5                = ParseInt(record.Occasion5),
					Weight5                  = ParseInt(record.Weight5)
				};	
				character.Create();

				// Store imported characters
				if (!ImportedCharacters.ContainsKey(record.CharacterName))
				{
					// The first row that uses a given name keeps it; a later row with the same
					// name or display name does not overwrite the mapping.
					ImportedCharacters.Add(record.CharacterName, character.CharacterId);
				}
				if (!ImportedCharacters.ContainsKey(record.CharacterDisplayName))
				{
					ImportedCharacters.Add(record.CharacterDisplayName, character.CharacterId);
				}
				// Store imported characters
				if (!CharacterDict.ContainsKey(int.Parse(record.CharacterId)))
				{
					CharacterDict.Add(character.CharacterId, character);
				}
			}	
		}

		/// <summary>
		/// For every quest with a positive ShopperId, looks up the character with that id, sets its
		/// UnlockQuestId and saves it. Because CharacterDict keys are unique, the match has at most
		/// one entry. When several quests share a shopper, the quest enumerated last is the one
		/// kept.
		/// </summary>
		public void InsertQuestID(IDictionary<int, Quest> questDict)
		{
			foreach (var q in questDict.Where(x => x.Value.ShopperId > 0))
			{
				List<Character> character = CharacterDict.Where(x => x.Key == q.Value.ShopperId).Select(x => x.Value).ToList();
				if (character != null && character.Count() > 0)
				{
					foreach (var c in character)
					{
						c.UnlockQuestId = q.Value.QuestId;
						c.Save();
					}
				}
			}
		}


		/// <summary>
		/// Rejects a zero id, a CharacterType outside CharacterType.AllTypes and a missing name,
		/// logging the reason before throwing.
		/// </summary>
		private void Validate(CharacterRecord record)
		{
			if (characterId == 0)
			{
				Debug.LogError("characterId should not be zero!");
				throw new System.ArgumentException();
			}

			if (!CharacterType.AllTypes.Contains(record.CharacterType))
			{
				Debug.LogError(string.Format("Invalid CharacterType = {0}", record.CharacterType));
				throw new System.ArgumentException();
			}

			if (string.IsNullOrEmpty(record.CharacterName))
			{
				Debug.LogError(string.Format("CharacterName can't be empty : " + record.CharacterId));
				throw new System.ArgumentException();
			}
		}
	}
}
