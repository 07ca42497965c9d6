using System.Collections.Generic;
using SellaZo.Models.DB;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Turns a content named in the balancing sheets (a type and an id) into what the database
	/// stores. A "product" becomes its item, or its prop when it has one; a "look" becomes the
	/// customisation's item; other types keep their id, with the type written as the unlock type
	/// string (e.g. "FloorTile" gives "floor_tile").
	/// </summary>
	public static class ContentReference
	{
		/// <summary>
		/// Returns false when a product or look id names no imported row.
		/// </summary>
		public static bool Resolve(string type, int id, IDictionary<int, Product> importedProducts, IDictionary<int, YouCustomization> importedYouCustomizations, out string typeName, out int contentId)
		{
			string lower = type == null ? string.Empty : type.ToLower().Trim();
			typeName = null;
			contentId = 0;

			if (lower == "product")
			{
				Product product;
				if (!importedProducts.TryGetValue(id, out product))
					return false;
				typeName = product.PropsId != 0 ? UserUnlockItem.Prop : UserUnlockItem.Item;
				contentId = product.PropsId != 0 ? product.PropsId : product.ItemId;
				return true;
			}

			if (lower == "look")
			{
				YouCustomization look;
				if (!importedYouCustomizations.TryGetValue(id, out look))
					return false;
				typeName = UserUnlockItem.Item;
				contentId = look.ItemId;
				return true;
			}

			switch (lower)
			{
				case "furniture": typeName = UserUnlockItem.Furniture; break;
				case "wallpaper": typeName = UserUnlockItem.Wallpaper; break;
				case "floortile":
				case "floor_tile": typeName = UserUnlockItem.FloorTile; break;
				case "pose": typeName = UserUnlockItem.Pose; break;
				case "expression": typeName = UserUnlockItem.Expression; break;
				case "occasion": typeName = UserUnlockItem.Occasion; break;
				case "item": typeName = UserUnlockItem.Item; break;
				case "prop": typeName = UserUnlockItem.Prop; break;
				default: typeName = lower; break;
			}
			contentId = id;
			return true;
		}
	}
}
