/*
 * Reads the wallpaper sheet and creates one Wallpaper per row marked for import, keeping each in
 * ImportedWallpapers. Colour and feature tag names are mapped to ids through tag tables read from
 * the given SQLite connection on the first call, so those tags must already be in the database.
 * Quest events are looked up by trimmed name in the map from the constructor. A tag name that is
 * not found throws and stops the import, whereas an unknown quest event is only logged.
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
	/// Imports the wallpapers, in the same way as the floor tile import. ImportedWallpapers is
	/// keyed by wallpaper id.
	/// </summary>
	public class WallpaperImporter : CsvImporter
	{
		/// <summary>
		/// Quest event ids by name, handed in by the caller and only read.
		/// </summary>
		private IDictionary<string, int> ImportedQuestEvent;

		public IDictionary<int, Wallpaper> ImportedWallpapers = new Dictionary<int, Wallpaper>();

		/// <summary>
		/// Feature tags by DisplayName, filled on the first import call and reused by later calls
		/// on the same importer.
		/// </summary>
		private Dictionary<string, FeatureTag> _featureTagDict;
		private Dictionary<string, ColorTag> _colorTagDict;

		public WallpaperImporter(string csvFilename, IDictionary<string, int> importedQuestEvent) : base(csvFilename)
		{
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
			if (_featureTagDict == null)
			{
				// Both tables load together, so the null check on the feature map covers the
				// colour map too; ToDictionary throws if two tags share a DisplayName.
				_featureTagDict = connection.Table<FeatureTag>().ToDictionary(x => x.DisplayName);
				_colorTagDict = connection.Table<ColorTag>().ToDictionary(x => x.DisplayName);
			}

			var records = csvContext.Read<WallpaperRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				// BundleName and StreamingBundleFilename come from the same ParseBundleName call
				// on ResourcePath, and both are null when the path is blank. IsHidden is true only
				// for the exact text "1".
				var wallpaper = new Wallpaper
				{
					WallpaperId = ParseInt(record.WallpaperId),
					WallpaperName = record.WallpaperName,
					DisplayName = record.DisplayName,
					CoinCost = ParseInt(record.CoinCost),
					GemCost = ParseInt(record.GemCost),
					UnlockLevel = ParseInt(record.UnlockLevel),
					UnlockQuestId = ParseInt(record.UnlockQuestId),
					ResourcePath = record.ResourcePath,
					BundleName = string.IsNullOrEmpty(record.ResourcePath) ? null : ParseBundleName(record.ResourcePath),
					StreamingBundleFilename = string.IsNullOrEmpty(record.ResourcePath) ? null : ParseBundleName(record.ResourcePath),
					BoutiqueId = ParseInt(record.BoutiqueId),
					IsHidden = record.IsHidden == "1"
				};

				// Up to three colour and six feature tags per wallpaper; a null cell gives 0.
				wallpaper.ColorTagId1 = ColorTagId(wallpaper, record.Color1);
				wallpaper.ColorTagId2 = ColorTagId(wallpaper, record.Color2);
				wallpaper.ColorTagId3 = ColorTagId(wallpaper, record.Color3);
				wallpaper.FeatureTagId1 = FeatureTagId(wallpaper, record.Feature1);
				wallpaper.FeatureTagId2 = FeatureTagId(wallpaper, record.Feature2);
				wallpaper.FeatureTagId3 = FeatureTagId(wallpaper, record.Feature3);
				wallpaper.FeatureTagId4 = FeatureTagId(wallpaper, record.Feature4);
				wallpaper.FeatureTagId5 = FeatureTagId(wallpaper, record.Feature5);
				wallpaper.FeatureTagId6 = FeatureTagId(wallpaper, record.Feature6);

				// An unknown quest event name stores 0 and logs, so the row is still saved.
				string questEventName = string.IsNullOrEmpty(record.QuestEvent) ? null : record.QuestEvent.Trim();
				if (!string.IsNullOrEmpty(questEventName))
				{
					wallpaper.QuestEventId = ImportedQuestEvent.ContainsKey(questEventName) ? ImportedQuestEvent[questEventName] : 0;
					if (wallpaper.QuestEventId == 0)
					{
						Debug.LogException(new Exception(string.Format("Wallpaper id {0}, questEventName: {1} not Found, Please double check!", wallpaper.WallpaperId, questEventName)));
					}
				}

				wallpaper.Create();
				// A repeated wallpaper id makes Add throw after that wallpaper was already
				// created.
				ImportedWallpapers.Add(wallpaper.WallpaperId, wallpaper);
			}
		}

		private int ColorTagId(Wallpaper wallpaper, string name)
		{
			// Only null means no tag; any other text has to match a colour tag's DisplayName
			// exactly, or the import stops with an exception.
			if (name == null)
				return 0;
			if (!_colorTagDict.ContainsKey(name))
				throw new Exception("WallpaperId: " + wallpaper.WallpaperId + " - ColorTag does not exist: " + name);
			return _colorTagDict[name].ColorTagId;
		}

		private int FeatureTagId(Wallpaper wallpaper, string name)
		{
			// Same rule as ColorTagId, checked against the feature tags.
			if (name == null)
				return 0;
			if (!_featureTagDict.ContainsKey(name))
				throw new Exception("WallpaperId: " + wallpaper.WallpaperId + " - FeatureTag does not exist: " + name);
			return _featureTagDict[name].FeatureTagId;
		}
	}
}
