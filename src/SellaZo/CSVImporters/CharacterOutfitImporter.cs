/*
 * Links characters to items: each CSV row marked Y names a character and an item, and becomes a
 * CharacterItem. Character names are resolved through the name-to-id lookup filled by
 * CharacterImporter, so that import must run first.
 */
using System.Collections.Generic;
using EvdaFen.Data;
using SellaZo.Models.DB;
using UnityEngine;
using System;

namespace SellaZo.CSVImporters
{
	public class CharacterOutfitImporter : CsvImporter
	{
		// Key being Character Display Name, Value being character.CharacterId. Note that Character may not exist in database
		private IDictionary<string, int> ImportedCharacters;

		int characterId;

		public CharacterOutfitImporter(string csvFilename, IDictionary<string, int> importedCharacters) : base(csvFilename)
		{
			ImportedCharacters = importedCharacters;
		}

		public override void Import()
		{
			var records = csvContext.Read<CharacterOutfitRecord>(CsvFilePath, csvFileDescription);

			int rowIndex = 1;

			foreach (var record in records)
			{
				// Skip the ones that are not to be imported
				if (record.Import == null || record.Import.ToUpper() != "Y")
				   continue;

				// TryGetValue sets characterId to 0 when the name is unknown, and Validate turns
				// that 0 into an ArgumentException that stops the import.
				ImportedCharacters.TryGetValue(record.CharacterName, out characterId);
				Validate(record);

				var characterItem = new CharacterItem
				{
					CharacterItemId		= ParseInt(record.CharacterItemId),
					CharacterId     	= characterId,
					ItemId 				= ParseInt(record.ItemId)
				};
				characterItem.Create();

				rowIndex += 1;
			}
		}

		private void Validate(CharacterOutfitRecord record)
		{
			if (characterId == 0)
			{
				Debug.LogError("characterId should not be zero! " + record.CharacterName);
				throw new System.ArgumentException();
			}

			// An ItemId that parses to 0 is rejected in the same way, after the error is logged
			// with the raw column text.
			if (ParseInt(record.ItemId) == 0)
			{
				Debug.LogError(string.Format("Invalid ItemId = {0}", record.ItemId));
				throw new System.ArgumentException();
			}
		}
	}
}
