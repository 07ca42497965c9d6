/*
 * Reads contest reward tag rows from a CSV file and, for each row marked for import, copies colour
 * and feature tag ids onto every Item whose AppLibrary3DAssetId equals the row's asset id. The
 * work runs through Import(SQLiteConnection), which passes the same connection to SetupTagging for
 * each matching item. On its first call SetupTagging loads all FeatureTag and ColorTag rows into
 * dictionaries keyed by display name, and these are reused for the rest of this importer's life.
 * Tag names with no match are gathered into one error log per item, and every matched item is
 * saved.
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
	/// The Contest Reward Item Tag Importer.
	/// </summary>
	public class ContestRewardItemTagImporter : CsvImporter
	{
		/// <summary>
		/// Display-name lookups that SetupTagging fills on its first call and reuses for every
		/// later row. ToDictionary throws if two tags in a table share a display name.
		/// </summary>
		private Dictionary<string, FeatureTag> _featureTagDict;
		private Dictionary<string, ColorTag> _colorTagDict;
 

		/// <summary>
		/// Initializes a new instance of the <see cref="ContestRewardItemTagImporter"/> class.
		/// </summary>
		/// <param name="csvFilename">The csv filename.</param>
		public ContestRewardItemTagImporter(string csvFilename)
			: base(csvFilename)
		{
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
			var csvRecords = csvContext.Read<ContestRewardItemTagRecord>(this.CsvFilePath, csvFileDescription);
			foreach (var record in csvRecords)
			{
				// The Import column is trimmed and upper-cased before the check, so " y " passes,
				// while "yes" or a missing value skips the row.
				if (record.Import == null || record.Import.Trim().ToUpper() != "Y")
				{
					continue;
				}

				int assetId = 0;
				// The row is keyed by AssetId. If AssetId is not an integer, the row is logged and
				// skipped.
				if (int.TryParse(record.AssetId, out assetId))
				{
					// One CSV row can tag several items that share the asset id. If no item
					// matches, nothing is logged and nothing happens.
					List<Item> itemTag = connection.Table<Item>().Where(x => x.AppLibrary3DAssetId == assetId).ToList();
					foreach (Item item in itemTag)
					{
						if (item != null)
						{
							this.SetupTagging(connection, record, item);
						}
						else
						{
							Debug.LogError("Item not exist: " + record.ItemId);
						}
					}
				}
				else
				{
					Debug.LogError("ItemId is not number: " + record.AssetId + " " + record.RewardItemName);
				}
			}
		}

		public void SetupTagging(SQLiteConnection connection, ContestRewardItemTagRecord record, Item item)
		{
			// Both dictionaries are built together, so checking only one for null covers both.
			// They come from whichever connection the first call receives.
			if (this._featureTagDict == null)
			{
				this._featureTagDict = connection.Table<FeatureTag>().ToDictionary(x => x.DisplayName);
				this._colorTagDict = connection.Table<ColorTag>().ToDictionary(x => x.DisplayName);
			}

			string msg = string.Empty;
			// Collects each unmatched name as a "name, " piece. If it is non-empty, at least one
			// slot lookup failed.
			string missingTag = string.Empty;
			msg += record.Feature1 + ", ";
			msg += record.Feature2 + ", ";
			msg += record.Feature3 + ", ";
			msg += record.Feature4 + ", ";
			msg += record.Feature5 + ", ";

			// An unknown colour name is reported with the missing features below and leaves its
			// slot as it was.
			if (record.Color1 != null)
			{
				// The lookup is an exact, case-sensitive match on display name, so "red" does not
				// find a tag named "Red".
				if (this._colorTagDict.ContainsKey(record.Color1))
				{
					item.ColorTagId1 = this._colorTagDict[record.Color1].ColorTagId;
				}
				else
				{
					missingTag += record.Color1 + ", ";
				}
			}

			if (record.Color2 != null)
			{
				if (this._colorTagDict.ContainsKey(record.Color2))
				{
					item.ColorTagId2 = this._colorTagDict[record.Color2].ColorTagId;
				}
				else
				{
					missingTag += record.Color2 + ", ";
				}
			}

			if (record.Color3 != null)
			{
				if (this._colorTagDict.ContainsKey(record.Color3))
				{
					item.ColorTagId3 = this._colorTagDict[record.Color3].ColorTagId;
				}
				else
				{
					missingTag += record.Color3 + ", ";
				}
			}

			if (record.Feature1 != null)
			{
				if (!this._featureTagDict.ContainsKey(record.Feature1))
				{
					UnityEngine.Debug.LogError("missing tag "+ record.Feature1);
				}
				if (this._featureTagDict.ContainsKey(record.Feature1))
				{
					item.FeatureTagId1 = this._featureTagDict[record.Feature1].FeatureTagId;
				}
				else
				{
					missingTag += record.Feature1 + ", ";
				}
			}

			// Feature slots 2 to 5 follow the same pattern. A null column leaves that slot's
			// existing id untouched.
			if (record.Feature2 != null)
			{
				if (this._featureTagDict.ContainsKey(record.Feature2))
				{
					item.FeatureTagId2 = this._featureTagDict[record.Feature2].FeatureTagId;
				}
				else
				{
					missingTag += record.Feature2 + ", ";
				}
			}

			if (record.Feature3 != null)
			{
				if (this._featureTagDict.ContainsKey(record.Feature3))
				{
					item.FeatureTagId3 = this._featureTagDict[record.Feature3].FeatureTagId;
				}
				else
				{
					missingTag += record.Feature3 + ", ";
				}
			}

			if (record.Feature4 != null)
			{
				if (this._featureTagDict.ContainsKey(record.Feature4))
				{
					item.FeatureTagId4 = this._featureTagDict[record.Feature4].FeatureTagId;
				}
				else
				{
					missingTag += record.Feature4 + ", ";
				}
			}

			if (record.Feature5 != null)
			{
				if (this._featureTagDict.ContainsKey(record.Feature5))
				{
					item.FeatureTagId5 = this._featureTagDict[record.Feature5].FeatureTagId;
				}
				else
				{
					missingTag += record.Feature5 + ", ";
				}
			}

			// Missing tags do not stop the row: the found tags are still saved and the
			// unmatched slots keep their earlier values.
			if (!string.IsNullOrEmpty(missingTag))
			{
				// Logs one line per item, for example "Product: 12:Missing Tag Red, Stripes, ".
				Debug.LogError(string.Format("Product: {0}:Missing Tag {1}", item.ItemId, missingTag));
			}

			item.Save();
		}
	}
}
