/*
 * Reads floor tile rows from a CSV file and, for each row marked "Y", builds a FloorTile, resolves
 * its colour and feature tag names to ids and resolves its quest event name through a map the
 * caller supplies. It then creates the tile and records it in ImportedFloorTiles by id. The work
 * runs through Import(SQLiteConnection), and the parameterless override does nothing. An unknown
 * tag name throws, which stops the loop partway, leaving tiles from earlier rows already created.
 * An unknown quest event name is only logged, and the tile is stored with QuestEventId 0.
 */
namespace SellaZo.CSVImporters
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using LINQtoCSV;

	using EvdaFen.Data;
	using EvdaFen.IO;

	using SellaZo.Models.DB;

	using SQLite;

	using UnityEngine;

	/// <summary>
	/// The Floor Tile Importer.
	/// </summary>
	public class FloorTileImporter : CsvImporter
	{
		/// <summary>
		/// Manages a names-to-ids lookup table for quest events imported from AddQuestEventsV2.csv.
		/// </summary>
		private IDictionary<string, int> ImportedQuestEvent;

		/// <summary>
		/// Filled by Import in CSV order. A duplicate FloorTileId throws from Add, and that happens
		/// after the duplicate row has already been created.
		/// </summary>
		public IDictionary<int, FloorTile> ImportedFloorTiles;

		/// <summary>
		/// Display-name lookups that SetupTagging fills on its first call and keeps for later rows.
		/// </summary>
		private Dictionary<string, FeatureTag> _featureTagDict;
		private Dictionary<string, ColorTag> _colorTagDict;

		/// <summary>
		/// Initializes a new instance of the <see cref="FloorTileImporter"/> class.
		/// </summary>
		/// <param name="csvFilename">
		/// The csv filename.
		/// </param>
		public FloorTileImporter(string csvFilename, IDictionary<string, int> importedQuestEvent)
			: base(csvFilename)
		{
			ImportedFloorTiles = new Dictionary<int, FloorTile>();
			// The map is read during Import, so it must hold the quest event names before Import
			// runs.
			ImportedQuestEvent = importedQuestEvent;
		}

		/// <summary>
		/// The import.
		/// </summary>
		public override void Import()
		{

		}

		internal void Import(SQLiteConnection connection)
		{
			// Import
			var csvRecords = csvContext.Read<FloorTileRecord>(this.CsvFilePath, csvFileDescription);
			foreach (var record in csvRecords)
			{
				// The Import check ignores case but does not trim, so " Y" skips the row.
				if (record.Import == null || record.Import.ToUpper() != "Y")
				{
					continue;
				}

				var floortile = new FloorTile();
				// ParseInt returns 0 for an empty cell and throws FormatException on text such as
				// "abc", which ends the whole import.
				floortile.FloorTileId = ParseInt(record.FloorTileId);
				floortile.BoutiqueId = ParseInt(record.BoutiqueId);
				floortile.TileOrder = ParseInt(record.TileOrder);
				floortile.DisplayOrder = ParseInt(record.DisplayOrder);
				floortile.DisplayName = record.DisplayName;
				floortile.CoinCost = ParseInt(record.CoinCost);
				floortile.GemCost = ParseInt(record.GemCost);
				floortile.UnlockLevel = ParseInt(record.UnlockLevel);
				floortile.UnlockQuestId = ParseInt(record.UnlockQuestId);
				floortile.ThumbnailId = record.ThumbnailId;
				// Only the exact text "1" marks the tile hidden, so "1 " or "true" give false.
				floortile.IsHidden = record.IsHidden == "1" ? true : false;

				// Tagging happens before Create so that the tag ids go into the created row. If
				// tagging throws, this tile is never created.
				this.SetupTagging(connection, record, floortile);

				// setup quest and event.
				string questEventName = string.IsNullOrEmpty(record.QuestEvent) ? null : record.QuestEvent.Trim();
				if (!string.IsNullOrEmpty(questEventName))
				{
					// The name is trimmed before lookup. A missing name stores 0 and logs an
					// exception without throwing, so the tile is still created.
					floortile.QuestEventId = (!ImportedQuestEvent.ContainsKey(questEventName)) ? 0 : ImportedQuestEvent[questEventName];
					if (floortile.QuestEventId == 0)
					{
						Debug.LogException(new Exception(string.Format("FloorTile id {0}, questEventName: {1} not Found, Please double check!", floortile.FloorTileId, questEventName)));
					}
				}
				else
				{
					floortile.QuestEventId = 0;
				}
				floortile.Create();
				this.ImportedFloorTiles.Add(floortile.FloorTileId, floortile);
			}
		}

		/// <summary>
		/// Fills colour slots 1 to 3 and then feature slots 1 to 6, each only when its column is
		/// non-null. The first unmatched name throws, and slots set before it stay on the tile
		/// object.
		/// </summary>
		public void SetupTagging(SQLiteConnection connection, FloorTileRecord record, FloorTile tile)
		{
			if (this._featureTagDict == null)
			{
				this._featureTagDict = connection.Table<FeatureTag>().ToDictionary(x => x.DisplayName);
				this._colorTagDict = connection.Table<ColorTag>().ToDictionary(x => x.DisplayName);
			}

			// Requires an exact, case-sensitive display-name match. For example, "Blue" found in
			// the dictionary yields that tag's ColorTagId, while "blue" throws.
			if (record.Color1 != null)
			{
				if (!this._colorTagDict.ContainsKey(record.Color1))
				{
					throw new Exception("FloorTileId: " + tile.FloorTileId + " - ColorTag does not exist: " + record.Color1);
				}
				tile.ColorTagId1 = this._colorTagDict[record.Color1].ColorTagId;
			}

			if (record.Color2 != null)
			{
				if (!this._colorTagDict.ContainsKey(record.Color2))
				{
					throw new Exception("FloorTileId: " + tile.FloorTileId + " - ColorTag does not exist: " + record.Color2);
				}
				tile.ColorTagId2 = this._colorTagDict[record.Color2].ColorTagId;
			}

			if (record.Color3 != null)
			{
				if (!this._colorTagDict.ContainsKey(record.Color3))
				{
					throw new Exception("FloorTileId: " + tile.FloorTileId + " - ColorTag does not exist: " + record.Color3);
				}
				tile.ColorTagId3 = this._colorTagDict[record.Color3].ColorTagId;
			}

			if (record.Feature1 != null)
			{
				if (!this._featureTagDict.ContainsKey(record.Feature1))
				{
					throw new Exception("FloorTileId: " + tile.FloorTileId + " - FeatureTag does not exist: " + record.Feature1);
				}
				tile.FeatureTagId1 = this._featureTagDict[record.Feature1].FeatureTagId;
			}

			if (record.Feature2 != null)
			{
				if (!this._featureTagDict.ContainsKey(record.Feature2))
				{
					throw new Exception("FloorTileId: " + tile.FloorTileId + " - FeatureTag does not exist: " + record.Feature2);
				}
				tile.FeatureTagId2 = this._featureTagDict[record.Feature2].FeatureTagId;
			}

			if (record.Feature3 != null)
			{
				if (!this._featureTagDict.ContainsKey(record.Feature3))
				{
					throw new Exception("FloorTileId: " + tile.FloorTileId + " - FeatureTag does not exist: " + record.Feature3);
				}
				tile.FeatureTagId3 = this._featureTagDict[record.Feature3].FeatureTagId;
			}

			if (record.Feature4 != null)
			{
				if (!this._featureTagDict.ContainsKey(record.Feature4))
				{
					throw new Exception("FloorTileId: " + tile.FloorTileId + " - FeatureTag does not exist: " + record.Feature4);
				}
				tile.FeatureTagId4 = this._featureTagDict[record.Feature4].FeatureTagId;
			}

			if (record.Feature5 != null)
			{
				if (!this._featureTagDict.ContainsKey(record.Feature5))
				{
					throw new Exception("FloorTileId: " + tile.FloorTileId + " - FeatureTag does not exist: " + record.Feature5);
				}
				tile.FeatureTagId5 = this._featureTagDict[record.Feature5].FeatureTagId;
			}

			// This importer has a sixth feature slot, and its lookup follows the same rule as the
			// others.
			if (record.Feature6 != null)
			{
				if (!this._featureTagDict.ContainsKey(record.Feature6))
				{
					throw new Exception("FloorTileId: " + tile.FloorTileId + " - FeatureTag does not exist: " + record.Feature6);
				}
				tile.FeatureTagId6 = this._featureTagDict[record.Feature6].FeatureTagId;
			}
		}
	}
}
