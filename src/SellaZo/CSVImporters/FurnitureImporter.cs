/*
 * Imports furniture rows with up to four colour rows each. The parameterless Import does nothing.
 * The connection overload loads the feature and colour tags by display name, then handles each
 * marked row. For each row it builds a Furniture, resolves its type and optional quest event,
 * creates it, records it in ImportedFurnitures and creates its colours. An unknown type or tag
 * name throws and stops the import, while an unknown quest event is only logged.
 */
using EvdaFen.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using SellaZo.Models.DB;
using SQLite;
using UnityEngine;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the furniture and up to four colours of each piece. The furniture type column holds
	/// a type's display name or name. The bundle, e.g. "furniture.Rack16", comes from the resource
	/// path. ImportedFurnitures is keyed by furniture id.
	/// </summary>
	public class FurnitureImporter : CsvImporter
	{
		/// <summary>
		/// Type name to type id, supplied by the caller; a furniture's type must be a key here.
		/// </summary>
		private IDictionary<string, int> ImportedFurnitureTypes;
		/// <summary>
		/// Display name to type name, consulted before the id lookup.
		/// </summary>
		private IDictionary<string, string> DisplayNameToNameDictionary;
		/// <summary>
		/// Quest event name to id; a name not found here stores 0.
		/// </summary>
		private IDictionary<string, int> ImportedQuestEvent;

		/// <summary>
		/// Keyed by FurnitureId. A duplicate id makes Add throw after Create has already run for
		/// that row.
		/// </summary>
		public IDictionary<int, Furniture> ImportedFurnitures = new Dictionary<int, Furniture>();

		private Dictionary<string, FeatureTag> _featureTagDict;
		private Dictionary<string, ColorTag> _colorTagDict;

		public FurnitureImporter(string csvFilename, IDictionary<string, int> importedFurnitureTypes, IDictionary<string, string> displayNameToNameDictionary, IDictionary<string, int> importedQuestEvent) : base(csvFilename)
		{
			ImportedFurnitureTypes = importedFurnitureTypes;
			DisplayNameToNameDictionary = displayNameToNameDictionary;
			ImportedQuestEvent = importedQuestEvent;
		}

		public override void Import()
		{
		}

		/// <summary>
		/// Rows are imported only through this overload, which reads the tags already in the
		/// database.
		/// </summary>
		internal void Import(SQLiteConnection connection)
		{
			// Tags are loaded only on the first call and reused afterwards, so tags added later
			// are not seen. Two tags sharing a display name make ToDictionary throw.
			if (_featureTagDict == null)
			{
				_featureTagDict = connection.Table<FeatureTag>().ToDictionary(x => x.DisplayName);
				_colorTagDict = connection.Table<ColorTag>().ToDictionary(x => x.DisplayName);
			}

			var records = csvContext.Read<FurnitureRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				// Flag columns are true for any number above 0, so 2 counts as true and -1 as
				// false. IsHidden is true only for the exact text "1". An empty resource path
				// gives null bundle names, and an empty escalate factor gives 0.
				var furniture = new Furniture
				{
					FurnitureId = ParseInt(record.FurnitureId),
					FurnitureName = record.FurnitureName,
					DisplayName = record.DisplayName,
					ManufacturerId = ParseInt(record.ManufacturerId),
					OccupiedLayer = ParseInt(record.OccupiedLayer),
					HasPodium = ParseInt(record.HasPodium) > 0,
					CanAttachToPodium = ParseInt(record.CanAttachToPodium) > 0,
					HasWall = ParseInt(record.HasWall) > 0,
					CanAttachToWall = ParseInt(record.CanAttachToWall) > 0,
					CoinCost = ParseInt(record.CoinCost),
					GemCost = ParseInt(record.GemCost),
					XpGain = ParseInt(record.XpGain),
					CleanUpCoinGain = ParseInt(record.CleanUpCoinGain),
					CleanUpXpGain = ParseInt(record.CleanUpXpGain),
					UnlockLevel = ParseInt(record.UnlockLevel),
					SizeX = ParseInt(record.SizeX),
					SizeZ = ParseInt(record.SizeZ),
					ResourcePath = record.ResourcePath,
					BundleName = string.IsNullOrEmpty(record.ResourcePath) ? null : ParseBundleName(record.ResourcePath),
					StreamingBundleFilename = string.IsNullOrEmpty(record.ResourcePath) ? null : ParseBundleName(record.ResourcePath),
					MaxQty = ParseInt(record.MaxQty),
					BoutiqueId = ParseInt(record.BoutiqueId),
					PriceEscalateFactor = string.IsNullOrEmpty(record.PriceEscalateFactor) ? 0f : ParseFloat(record.PriceEscalateFactor),
					MaxQtyGemUnlockCost = ParseInt(record.MaxQtyGemUnlockCost),
					IsHidden = record.IsHidden == "1"
				};

				// The type is looked up by display name first, then by name; an unknown type
				// throws, naming the furniture.
				string typeName = record.FurnitureType == null ? null : record.FurnitureType.Trim();
				// Example: " Rack " trims to "Rack". If "Rack" is a display name it becomes the
				// mapped name; otherwise it goes unchanged to the id lookup.
				if (typeName != null && DisplayNameToNameDictionary.ContainsKey(typeName))
				{
					typeName = DisplayNameToNameDictionary[typeName];
				}
				if (typeName == null || !ImportedFurnitureTypes.ContainsKey(typeName))
				{
					// The message quotes the column value before trimming.
					throw new Exception("FurnitureId: " + furniture.FurnitureId + " - FurnitureType does not exist: " + record.FurnitureType);
				}
				furniture.FurnitureType = typeName;
				furniture.FurnitureTypeId = ImportedFurnitureTypes[typeName];

				// An unknown quest event name stores 0 and logs, so the row is still saved.
				string questEventName = string.IsNullOrEmpty(record.QuestEvent) ? null : record.QuestEvent.Trim();
				// An empty or missing column leaves QuestEventId untouched.
				if (!string.IsNullOrEmpty(questEventName))
				{
					furniture.QuestEventId = ImportedQuestEvent.ContainsKey(questEventName) ? ImportedQuestEvent[questEventName] : 0;
					// Also logs when a known event maps to the id 0.
					if (furniture.QuestEventId == 0)
					{
						Debug.LogException(new Exception(string.Format("Furniture id {0}, questEventName: {1} not Found, Please double check!", furniture.FurnitureId, questEventName)));
					}
				}

				// The furniture is created before its colours and added to ImportedFurnitures only
				// after Create.
				furniture.Create();
				ImportedFurnitures.Add(furniture.FurnitureId, furniture);

				// Each of the four slots has its own code, three colour tag names and six feature
				// tag names; an empty code skips that slot.
				CreateColor(furniture, record.ColorCode1, new[] { record.C1Color1, record.C1Color2, record.C1Color3 }, new[] { record.C1Feature1, record.C1Feature2, record.C1Feature3, record.C1Feature4, record.C1Feature5, record.C1Feature6 });
				CreateColor(furniture, record.ColorCode2, new[] { record.C2Color1, record.C2Color2, record.C2Color3 }, new[] { record.C2Feature1, record.C2Feature2, record.C2Feature3, record.C2Feature4, record.C2Feature5, record.C2Feature6 });
				CreateColor(furniture, record.ColorCode3, new[] { record.C3Color1, record.C3Color2, record.C3Color3 }, new[] { record.C3Feature1, record.C3Feature2, record.C3Feature3, record.C3Feature4, record.C3Feature5, record.C3Feature6 });
				CreateColor(furniture, record.ColorCode4, new[] { record.C4Color1, record.C4Color2, record.C4Color3 }, new[] { record.C4Feature1, record.C4Feature2, record.C4Feature3, record.C4Feature4, record.C4Feature5, record.C4Feature6 });
			}
		}

		/// <summary>
		/// Creates one colour of a piece from its hex code, e.g. "C8A165"; an empty code creates
		/// nothing. An unknown tag name throws, naming the furniture.
		/// </summary>
		private void CreateColor(Furniture furniture, string colorCode, string[] colors, string[] features)
		{
			if (string.IsNullOrEmpty(colorCode))
				return;

			// The trimmed code supplies the colour channels, the stored name and, when a resource
			// path exists, the material name.
			Color color = ColorTagImporter.hexToColor(colorCode.Trim());
			var furnitureColor = new FurnitureColor
			{
				FurnitureId = furniture.FurnitureId,
				ColorName = colorCode.Trim(),
				ColorMaterialName = string.IsNullOrEmpty(furniture.ResourcePath) ? null : FurnitureColor.FurnitureColorMaterialName(furniture.ResourcePath, colorCode.Trim()),
				Red = color.r,
				Green = color.g,
				Blue = color.b,
				ColorTagId1 = ColorTagId(furniture, colors[0]),
				ColorTagId2 = ColorTagId(furniture, colors[1]),
				ColorTagId3 = ColorTagId(furniture, colors[2]),
				FeatureTagId1 = FeatureTagId(furniture, features[0]),
				FeatureTagId2 = FeatureTagId(furniture, features[1]),
				FeatureTagId3 = FeatureTagId(furniture, features[2]),
				FeatureTagId4 = FeatureTagId(furniture, features[3]),
				FeatureTagId5 = FeatureTagId(furniture, features[4]),
				FeatureTagId6 = FeatureTagId(furniture, features[5])
			};
			furnitureColor.Create();
		}

		private int ColorTagId(Furniture furniture, string name)
		{
			// Only null maps to 0. Names are not trimmed, so any other value must match a tag's
			// display name exactly or this throws.
			if (name == null)
				return 0;
			if (!_colorTagDict.ContainsKey(name))
				throw new Exception("FurnitureId: " + furniture.FurnitureId + " - ColorTag does not exist: " + name);
			return _colorTagDict[name].ColorTagId;
		}

		private int FeatureTagId(Furniture furniture, string name)
		{
			// Same rule as ColorTagId, checked against the feature tags.
			if (name == null)
				return 0;
			if (!_featureTagDict.ContainsKey(name))
				throw new Exception("FurnitureId: " + furniture.FurnitureId + " - FeatureTag does not exist: " + name);
			return _featureTagDict[name].FeatureTagId;
		}
	}
}
