using EvdaFen.Solvavo;
using SellaZo.Models.DB;
using System.Collections.Generic;
using System.Linq;
using UnityExtensions;

namespace SellaZo.Services
{
	public static class IEquipmentControllerExtensions
	{
		/// <summary>
		/// Equip an item and return whether or not the item actually had a change.
		/// </summary>
		/// <param name="refreshAllMaterials">
		/// Whether to update the materials of all item. Set to false if you are going
		/// to do it yourself later on.
		/// </param>
		public static CosmeticPart EquipItemChecked(this EquipmentController controller, Item item,
			IEnumerable<Item> defaultItems = null, bool refreshAllMaterials = true)
		{
			// Returning None for an item already worn keeps callers from refreshing materials or
			// re-running conflict removal.
			if (controller.IsEquipped(item))
			{
				return CosmeticPart.None;
			}

			var cosmeticInfoPlaceholder = CosmeticPart.None;
			// Conflicts are removed before equipping, and defaults are re-added afterwards, so
			// defaults are tested against the new item too.
			CosmeticPart conflictInfo = UnequipConflictedItems(controller, item, defaultItems,
				refreshAllMaterials: false);
			CosmeticPart equipInfo = controller.EquipItem(item, refreshAllMaterials: false);
			if (defaultItems != null)
			{
				cosmeticInfoPlaceholder = PutOnDefaultItems(controller, defaultItems, refreshAllMaterials: false);
			}

			// Combined flags from all three steps, e.g. conflict removal touching one part and
			// equip touching another yields both parts.
			CosmeticPart changeInfo = cosmeticInfoPlaceholder | conflictInfo | equipInfo;

			if (changeInfo != CosmeticPart.None)
			{
				// MG-29012 - Avoid clobbering of cam textures by only selectively updating materials.
				if (refreshAllMaterials)
				{
					controller.RefreshMaterials(changeInfo);
				}
			}
			
			return changeInfo;
		}

		/// <summary>
		/// Unequip an item and return whether or not the item actually had a change.
		/// </summary>
		/// <param name="refreshAllMaterials">
		/// Whether to update the materials of all items. Set to false if you are going
		/// to do it yourself later on.
		/// </param>
		public static CosmeticPart UnequipItemChecked(this EquipmentController controller, Item equippedItem,
			IEnumerable<Item> defaultItems = null, bool refreshAllMaterials = true)
		{
			if (!controller.IsEquipped(equippedItem))
			{
				return CosmeticPart.None;
			}

			// The item is removed before defaults are restored, so a default it was blocking can
			// come back.
			var cosmeticInfoPlaceholder = CosmeticPart.None;
			CosmeticPart changeInfo = controller.UnequipItem(equippedItem, refreshAllMaterials: false);
			if (defaultItems != null)
			{
				cosmeticInfoPlaceholder = PutOnDefaultItems(controller, defaultItems, refreshAllMaterials: false);
			}

			CosmeticPart extraInfo = cosmeticInfoPlaceholder | changeInfo;

			// MG-8361 Only refresh if there is actually a change.
			if (extraInfo != CosmeticPart.None)
			{
				if (refreshAllMaterials)
				{
					controller.RefreshMaterials(extraInfo);
				}
			}
			
			return extraInfo;
		}

		/// <summary>
		/// Checks whether two items are conflicted with each other.
		/// </summary>
		/// <param name="defaultItems">Optional default items; when exactly one of the two items is a default item,
		/// extra category rules decide whether the other item conflicts with it.</param>
		public static bool IsItemConflictedFull(Item item1, Item item2,
			IEnumerable<Item> defaultItems = null)
		{
			#region Category Based
			//MG-35736 Optional parameter / preset forcing logic:
			bool isItem1Default = false;
			// Being a default item is decided by membership in defaultItems, which uses the item's
			// equality.
			if (defaultItems != null && defaultItems.Contains(item1))
			{
				isItem1Default = true;
			}
			bool isItem2Default = false;
			if (defaultItems != null && defaultItems.Contains(item2))
			{
				isItem2Default = true;
			}
			if (isItem1Default || isItem2Default)
			{
				// Two default items never conflict with each other, so the whole default set can
				// be worn together.
				if (isItem1Default && isItem2Default)
				{
					return false;
				}
				Item defaultItem, optionalItem;
				if (isItem1Default)
				{
					defaultItem = item1;
					optionalItem = item2;
				}
				else
				{
					defaultItem = item2;
					optionalItem = item1;
				}
				// Only one direction is checked: the default item's category selects which
				// optional categories displace it.
				if (defaultItem.CategoryId == 2)
				{
					if (optionalItem.CategoryId == 1 ||
					    optionalItem.CategoryId == 2 ||
					    optionalItem.CategoryId == 11 ||
					    optionalItem.CategoryId == 12 ||
					    optionalItem.CategoryId == 27 ||
					    optionalItem.CategoryId == 31)
					{
						return true;
					}
					if (optionalItem.CategoryId == 45)
					{
						if (optionalItem.ConflictLayerId1 == 68 || optionalItem.ConflictLayerId2 == 68 ||
						    optionalItem.ConflictLayerId3 == 68 || optionalItem.ConflictLayerId4 == 68 ||
						    optionalItem.ConflictLayerId1 == 1 || optionalItem.ConflictLayerId2 == 1 ||
						    optionalItem.ConflictLayerId3 == 1 || optionalItem.ConflictLayerId4 == 1)
						{
							return true;
						}
					}
				}
				if (defaultItem.CategoryId == 4 ||
				    defaultItem.CategoryId == 3 ||
				    defaultItem.CategoryId == 8)
				{
					if (optionalItem.CategoryId == 1 ||
						optionalItem.CategoryId == 3 ||
						optionalItem.CategoryId == 4 ||
						optionalItem.CategoryId == 11 ||
						optionalItem.CategoryId == 12 ||
						optionalItem.CategoryId == 27 ||
						optionalItem.CategoryId == 32 ||
						optionalItem.CategoryId == 45)
					{
						return true;
					}
				}
			}
			#endregion
			#region MG-35736 JSON check
			//MG-35736 / MG-35981 For now preventing all multi-equipping of json assets, since json assets are all or nothing.
			if (item1.IsJsonAsset || item2.IsJsonAsset)
			{
				if (item1.CategoryId == item2.CategoryId)
				{
					return true;
				}
				return false;
			}
			#endregion
			//If a pair is in there, then they are conflicted.
			foreach (var layerId in item1.GetConflictLayerIds())
			{
				var matchingConflictRecords = GameController.Instance.UserDataService.AppLibrary3DLayerConflictList
					.Where(x => x.AppLibrary3DLayer1Id == layerId);
				foreach (var matchingConflictRecord in matchingConflictRecords)
				{
					foreach (var layerId2 in item2.GetConflictLayerIds())
					{
						if (matchingConflictRecord.AppLibrary3DLayer2Id == layerId2)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		
		#region Private Methods

		private static CosmeticPart PutOnDefaultItems(this EquipmentController controller,
			IEnumerable<Item> defaultItems, bool refreshAllMaterials = true)
		{
			if (defaultItems == null) return CosmeticPart.None;
			var itemsToEquip = new List<Item>();
			foreach (Item defaultItem in defaultItems)
			{
				if (controller.IsEquipped(defaultItem))
				{
					continue;
				}
				//MG-35736 The currently equipped items have priority if there is a conflict:
				//check all the currently equipped items against what's going to be auto-equipped as a default.
				Item[] itemsToCheck = controller.GetEquippedItems();
				var conflicting = false;
				foreach (Item equippedItem in itemsToCheck)
				{
					if (IsItemConflictedFull(defaultItem, equippedItem, defaultItems))
					{
						conflicting = true;
						break;
					}
				}
				if (!conflicting)
				{
					itemsToEquip.Add(defaultItem);
				}
			}

			return controller.EquipAllItems(itemsToEquip, refreshAllMaterials);
		}
		
		private static CosmeticPart UnequipConflictedItems(this EquipmentController controller, Item item,
			IEnumerable<Item> defaultItems, bool refreshAllMaterials = true)
		{
			//All currently equipped items
			Item[] itemsToCheck = controller.GetEquippedItems();
			//All the items that conflict with the currently equipped items.
			var conflictedItemsToUnequip = new List<Item>();
			foreach (Item equippedItem in itemsToCheck)
			{
				// The item itself is excluded so it is never unequipped as its own conflict.
				if (equippedItem != item &&
				    IsItemConflictedFull(item, equippedItem, defaultItems))
				{
					conflictedItemsToUnequip.Add(equippedItem);
				}
			}

			//Unequip all the conflicted items.
			return controller.UnequipItems(conflictedItemsToUnequip, refreshAllMaterials);
		}
		#endregion
	}
}
