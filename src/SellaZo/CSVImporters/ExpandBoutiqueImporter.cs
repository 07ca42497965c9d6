/*
 * Reads boutique expansion rows from a CSV file and creates one ExpandBoutique record for each row
 * marked "Y". Each numeric column goes through int.TryParse. A failed parse logs a warning and
 * leaves that field at 0, but the record is still created. The coin and gem cost columns have
 * their commas removed before parsing, while the other columns are parsed as they stand.
 */
namespace SellaZo.CSVImporters
{
	using LINQtoCSV;

	using EvdaFen.Data;
	using EvdaFen.IO;

	using SellaZo.Models.DB;

	using UnityEngine;
	using SellaZo.CSVImporters;

	/// <summary>
	/// The Expand Boutique Importer.
	/// </summary>
	public class ExpandBoutiqueImporter : CsvImporter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ExpandBoutiqueImporter"/> class.
		/// </summary>
		/// <param name="csvFilename">The csv filename.</param>
		public ExpandBoutiqueImporter(string csvFilename)
			: base(csvFilename)
		{
		}

		/// <summary>
		/// The import.
		/// </summary>
		public override void Import()
		{
			// Import
			var csvRecords = csvContext.Read<ExpandBoutiqueRecord>(this.CsvFilePath, csvFileDescription);
			foreach (var record in csvRecords)
			{
				
				// The value is upper-cased but not trimmed, so "y" is accepted and " Y" is
				// skipped.
				if (record.Import == null || record.Import.ToUpper() != "Y")
				{
					continue;
				}
				// If a parse fails, the field stays 0, because TryParse sets its out value to 0 on
				// failure.
				int expandBoutiqueId = 0;
				int boutiqueId = 0;
				int boutiqueLevel = 0;
				string boutiquePrefab = string.Empty;
				int coinCost = 0;
				int gemCost = 0;
				int sizeX = 0;
				int sizeY = 0;
				int unlockLevel = 0;
				int tiles = 0;
				int walls = 0;

				// When the id itself fails to parse, every later warning for this row reports id
				// 0.
				if (!int.TryParse(record.ExpandBoutiqueId, out expandBoutiqueId))
				{
					Debug.LogWarning(string.Format("Failed to parse ID of Expand Boutique"));				
				}

				if (!int.TryParse(record.BoutiqueId, out boutiqueId))
				{
					Debug.LogWarning(string.Format("Failed to parse BoutiqueId of Expand Boutique: {0}", expandBoutiqueId));
				}
		
				if (!int.TryParse(record.BoutiqueLevel, out boutiqueLevel))
				{
					Debug.LogWarning(string.Format("Failed to parse BoutiqueId of Expand Boutique: {0}, level {1}", expandBoutiqueId, record.BoutiqueLevel));
				}

				// Thousands separators are stripped first, so "12,000" becomes "12000" and then
				// 12000. Columns without this step, such as SizeX, would turn "1,000" into 0 with
				// a warning.
				if (!int.TryParse(record.CoinCost.Replace(",", string.Empty), out coinCost))
				{
					Debug.LogWarning(string.Format("Failed to parse CoinCost of Expand Boutique: {0}", expandBoutiqueId));
				}

				if (!int.TryParse(record.GemCost.Replace(",", string.Empty), out gemCost))
				{
					Debug.LogWarning(string.Format("Failed to parse GemCost of Expand Boutique: {0}", expandBoutiqueId));
				}

				if (!int.TryParse(record.SizeX, out sizeX))
				{
					Debug.LogWarning(string.Format("Failed to parse GemCost of Expand Boutique: {0}", expandBoutiqueId));
				}

				if (!int.TryParse(record.SizeY, out sizeY))
				{
					Debug.LogWarning(string.Format("Failed to parse GemCost of Expand Boutique: {0}", expandBoutiqueId));
				}

				if (!int.TryParse(record.UnlockLevel, out unlockLevel))
				{
					Debug.LogWarning(string.Format("Failed to parse UnlockLevel of Expand Boutique: {0}", expandBoutiqueId));
				}

				if (!int.TryParse(record.TilesAtThisLevel, out tiles))
				{
					Debug.LogWarning(string.Format("Failed to parse TilesAtThisLevel of Expand Boutique: {0}", expandBoutiqueId));
				}

				if (!int.TryParse(record.WallsAtThisLevel, out walls))
				{
					Debug.LogWarning(string.Format("Failed to parse WallsAtThisLevel of Expand Boutique: {0}", expandBoutiqueId));
				}

				// The record is built and created even when some fields produced warnings. The
				// importer does not check for duplicate ids.
				ExpandBoutique expandBoutique = new ExpandBoutique
				{
					ExpandBoutiqueId = expandBoutiqueId,
					BoutiqueId = boutiqueId,
					BoutiqueLevel = boutiqueLevel,
					BoutiquePrefab = record.BoutiquePrefab,
					CoinCost = coinCost,
					GemCost = gemCost,
					SizeX = sizeX,
					SizeY = sizeY,
					UnlockLevel = unlockLevel,
					TilesAtThisLevel = tiles,
					WallsAtThisLevel = walls,
				};
				expandBoutique.Create();
			}
		}
	}
}
