/*
 * Reads the product behaviour sheet and creates one ProductBehaviour per row marked for import.
 * Sold and try-on furniture types are kept both as the sheet's name and as an id looked up in the
 * furniture type map passed in, and four optional vector cells are split into X, Y and Z fields.
 * The map must already hold the furniture types, since a name missing from it becomes 0 without
 * any log.
 */
using EvdaFen.Data;
using System.Collections.Generic;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports how products are sold, picked up and tried on. Furniture type names are resolved
	/// to ids; an empty vector cell leaves its three values at 0.
	/// </summary>
	public class ProductBehaviourImporter : CsvImporter
	{
		/// <summary>
		/// Furniture type ids keyed by name, handed in by the caller and only read.
		/// </summary>
		private IDictionary<string, int> ImportedFurnitureTypes;

		public ProductBehaviourImporter(string csvFilename, IDictionary<string, int> importedFurnitureTypes) : base(csvFilename)
		{
			ImportedFurnitureTypes = importedFurnitureTypes;
		}

		public override void Import()
		{
			var records = csvContext.Read<ProductBehaviourRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				// IsSpawnProps is derived, not read: it is true whenever SpawnPropsType has any
				// text, while IsSpawnProduct needs a value above 0.
				var behaviour = new ProductBehaviour
				{
					ProductBehaviourId = ParseInt(record.ProductBehaviourId),
					BehaviourName = record.BehaviourName,
					SoldFurnitureType1 = record.SoldFurnitureType1,
					SoldFurnitureTypeId1 = FurnitureTypeId(record.SoldFurnitureType1),
					SoldFurnitureType2 = record.SoldFurnitureType2,
					SoldFurnitureTypeId2 = FurnitureTypeId(record.SoldFurnitureType2),
					PickUpAnimation = record.PickUpAnimation,
					PickUpEquipProps = record.PickUpEquipProps,
					HoldAnimation = record.HoldAnimation,
					IsSpawnProduct = ParseInt(record.IsSpawnProduct) > 0,
					SpawnPropsType = record.SpawnPropsType,
					IsSpawnProps = !string.IsNullOrEmpty(record.SpawnPropsType),
					SpawnLocator = record.SpawnLocator,
					TryFurnitureType = record.TryFurnitureType,
					TryFurnitureTypeId = FurnitureTypeId(record.TryFurnitureType),
					TryBehaviour = record.TryBehaviour
				};

				// Each of the four vector cells is parsed on its own, so one blank cell leaves
				// only its own three fields untouched.
				if (!string.IsNullOrEmpty(record.SpawnOffset))
				{
					var v = ParseVector3(record.SpawnOffset);
					behaviour.SpawnOffsetX = v.x; behaviour.SpawnOffsetY = v.y; behaviour.SpawnOffsetZ = v.z;
				}
				if (!string.IsNullOrEmpty(record.SpawnRotationOffset))
				{
					var v = ParseVector3(record.SpawnRotationOffset);
					behaviour.SpawnRotationOffsetX = v.x; behaviour.SpawnRotationOffsetY = v.y; behaviour.SpawnRotationOffsetZ = v.z;
				}
				if (!string.IsNullOrEmpty(record.SpawnScale))
				{
					var v = ParseVector3(record.SpawnScale);
					behaviour.SpawnScaleX = v.x; behaviour.SpawnScaleY = v.y; behaviour.SpawnScaleZ = v.z;
				}
				if (!string.IsNullOrEmpty(record.OnFurnitureScale))
				{
					var v = ParseVector3(record.OnFurnitureScale);
					behaviour.OnFurnitureScaleX = v.x; behaviour.OnFurnitureScaleY = v.y; behaviour.OnFurnitureScaleZ = v.z;
				}

				behaviour.Create();
			}
		}

		/// <summary>
		/// An empty or unknown type name gives 0.
		/// </summary>
		private int FurnitureTypeId(string name)
		{
			int id;
			// Both checks matter: a null or empty name skips the lookup, and the trim means " Rack
			// " finds an entry stored as "Rack".
			return !string.IsNullOrEmpty(name) && ImportedFurnitureTypes.TryGetValue(name.Trim(), out id) ? id : 0;
		}
	}
}
