/*
 * Turns each asset sheet row marked for import into a Product row in the database and copies the
 * row's colour and feature tags onto the item or prop it sells. Import(SQLiteConnection) caches
 * items, props and tags from the connection on its first call. For each row it builds the product,
 * resolves furniture type and quest event names through the dictionaries given to the constructor,
 * sets the tags, creates the product and records it in ImportedProducts. Unknown furniture types
 * and quest events are logged and the row carries on; an unknown tag name throws out of Import.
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
	/// Imports the products, each an item or a prop sold on furniture of one type (named by type
	/// name). The sheet's CustomersPerMinute column fills CustomersPerHour as it is.
	/// ImportedProducts is keyed by product id; DailyItemCount counts the products per daily
	/// limited date, in the same way as the customisation import.
	/// </summary>
	public class AssetImporter : CsvImporter
	{
		/// <summary>
		/// Furniture type name to id, looked up with the sheet's name trimmed.
		/// </summary>
		private IDictionary<string, int> ImportedFurnitureTypes;
		/// <summary>
		/// Quest event name to id; a name missing here, or mapped to 0, leaves the product's
		/// QuestEventId at 0.
		/// </summary>
		private IDictionary<string, int> ImportedQuestEvent;

		public IDictionary<int, Product> ImportedProducts = new Dictionary<int, Product>();
		public Dictionary<DateTime, int> DailyItemCount = new Dictionary<DateTime, int>();

		/// <summary>
		/// Items and props by their ids, tags by DisplayName; SetupTagging edits these cached
		/// objects in place and saves them.
		/// </summary>
		private Dictionary<int, Item> _itemDict;
		private Dictionary<int, Props> _propsDict;
		private Dictionary<string, FeatureTag> _featureTagDict;
		private Dictionary<string, ColorTag> _colorTagDict;

		public AssetImporter(string csvFilename, IDictionary<string, int> importedFurnitureTypes, IDictionary<string, int> importedQuestEvent) : base(csvFilename)
		{
			ImportedFurnitureTypes = importedFurnitureTypes;
			ImportedQuestEvent = importedQuestEvent;
		}

		public override void Import()
		{
		}

		/// <summary>
		/// Rows are imported only through this overload, which reads the items, props and tags already
		/// in the database.
		/// </summary>
		internal void Import(SQLiteConnection connection)
		{
			// Loaded only once, so a later call reuses these dictionaries and does not see rows
			// added to those tables since. ToDictionary throws if two tags share a display name.
			if (_itemDict == null)
			{
				_itemDict = connection.Table<Item>().ToDictionary(x => x.ItemId);
				_propsDict = connection.Table<Props>().ToDictionary(x => x.PropsId);
				_featureTagDict = connection.Table<FeatureTag>().ToDictionary(x => x.DisplayName);
				_colorTagDict = connection.Table<ColorTag>().ToDictionary(x => x.DisplayName);
			}

			var records = csvContext.Read<AssetRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				// A row is skipped unless its Import column reads Y in either case; an empty value
				// skips it too.
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				var product = new Product
				{
					ProductId = ParseInt(record.ProductId),
					BrandId = ParseInt(record.BrandId),
					ItemId = ParseInt(record.ItemId),
					PropsId = ParseInt(record.PropsId),
					ProductBehaviourId = ParseInt(record.ProductBehaviourId),
					Name = record.ItemName,
					CategoryId = ParseInt(record.CategoryId),
					MinVipLevel = ParseInt(record.MinVipLevel),
					UnlockLevel = ParseInt(record.UnlockLevel),
					OrderTime = ParseInt(record.OrderTime),
					SellPricePerPiece = ParseInt(record.SellPricePerPiece),
					OrderCost = ParseInt(record.OrderCostInt),
					CustomersPerHour = ParseInt(record.CustomersPerMinute),
					CleanUpCoinGain = ParseInt(record.CleanUpCoinGain),
					CleanUpXpGain = ParseInt(record.CleanUpXpGain),
					OrderXpGain = ParseInt(record.OrderXp),
					Quantity = ParseInt(record.Quantity),
					GemOrderCost = ParseInt(record.GemOrderCost),
					BoutiqueId = ParseInt(record.BoutiqueId),
					DesignCost = ParseInt(record.CoinDesignCost),
					GemDesignCost = ParseInt(record.GemDesignCost),
					IsHidden = ParseInt(record.IsHidden) > 0,
					IsNUXEarlyItem = ParseInt(record.IsNUXEarlyItem) > 0,
					DailyLimitedDate = string.IsNullOrEmpty(record.DailyLimitedTime) ? DateTime.MinValue : Convert.ToDateTime(record.DailyLimitedTime)
				};

				// An empty or unknown furniture type leaves the id at 0 and is logged.
				product.FurnitureType = record.FurnitureType;
				// An empty type leaves FurnitureTypeId at its default without logging. The lookup
				// trims the name, but FurnitureType keeps the text as given.
				if (!string.IsNullOrEmpty(record.FurnitureType))
				{
					int furnitureTypeId;
					if (ImportedFurnitureTypes.TryGetValue(record.FurnitureType.Trim(), out furnitureTypeId))
						product.FurnitureTypeId = furnitureTypeId;
					else
						Debug.LogError(string.Format("Product id {0}, furniture type {1} not found", product.ProductId, record.FurnitureType));
				}

				// Each vector is set only when its column has text; otherwise its three fields
				// keep their defaults.
				if (!string.IsNullOrEmpty(record.AssetOffset))
				{
					var v = ParseVector3(record.AssetOffset);
					product.OffsetX = v.x; product.OffsetY = v.y; product.OffsetZ = v.z;
				}
				if (!string.IsNullOrEmpty(record.AssetRotation))
				{
					var v = ParseVector3(record.AssetRotation);
					product.RotationX = v.x; product.RotationY = v.y; product.RotationZ = v.z;
				}
				if (!string.IsNullOrEmpty(record.AssetCloseUpOffset))
				{
					var v = ParseVector3(record.AssetCloseUpOffset);
					product.CloseUpOffsetX = v.x; product.CloseUpOffsetY = v.y; product.CloseUpOffsetZ = v.z;
				}
				if (!string.IsNullOrEmpty(record.AssetCloseUpRotation))
				{
					var v = ParseVector3(record.AssetCloseUpRotation);
					product.CloseUpRotationX = v.x; product.CloseUpRotationY = v.y; product.CloseUpRotationZ = v.z;
				}

				// MinValue stands for no daily date. TryGetValue gives 0 for a new date, so the
				// first product on a day stores 1, and three products on that day leave 3.
				if (product.DailyLimitedDate != DateTime.MinValue)
				{
					int count;
					DailyItemCount.TryGetValue(product.DailyLimitedDate, out count);
					DailyItemCount[product.DailyLimitedDate] = count + 1;
				}

				// An unknown name is logged through LogException rather than thrown, so the
				// product is still created with QuestEventId 0.
				string questEventName = string.IsNullOrEmpty(record.QuestEvent) ? null : record.QuestEvent.Trim();
				if (!string.IsNullOrEmpty(questEventName))
				{
					product.QuestEventId = ImportedQuestEvent.ContainsKey(questEventName) ? ImportedQuestEvent[questEventName] : 0;
					if (product.QuestEventId == 0)
					{
						Debug.LogException(new Exception(string.Format("Product id {0}, questEventName: {1} not Found, Please double check!", product.ProductId, questEventName)));
					}
				}

				// Tagging runs before Create, so an unknown tag throws before this product is
				// created, while products from earlier rows stay created.
				SetupTagging(record, product);
				product.Create();
				// Add throws on a product id already seen by this importer, after that duplicate
				// row has been created.
				ImportedProducts.Add(product.ProductId, product);
			}
		}

		/// <summary>
		/// Sets the colour and feature tags on what the product sells: on its item and every item
		/// sharing the item's 3D asset, or on its prop. An unknown tag name throws, naming the
		/// product.
		/// </summary>
		private void SetupTagging(AssetRecord record, Product product)
		{
			// All tag ids are resolved before anything changes, so an unknown name throws with no
			// item or prop touched.
			int[] colors = { ColorTagId(product, record.Color1), ColorTagId(product, record.Color2), ColorTagId(product, record.Color3) };
			int[] features = { FeatureTagId(product, record.Feature1), FeatureTagId(product, record.Feature2), FeatureTagId(product, record.Feature3),
				FeatureTagId(product, record.Feature4), FeatureTagId(product, record.Feature5), FeatureTagId(product, record.Feature6) };

			Item item;
			Props props;
			// A found item wins and the prop is tagged only when there is none; with neither
			// found, nothing is tagged and no error is raised.
			if (product.ItemId > 0 && _itemDict.TryGetValue(product.ItemId, out item))
			{
				// Every item sharing the 3D asset id gets these tags, so when several products
				// point at such items, the last row imported decides their tags.
				var items = item.AppLibrary3DAssetId > 0 ? _itemDict.Values.Where(x => x.AppLibrary3DAssetId == item.AppLibrary3DAssetId).ToList() : new List<Item> { item };
				foreach (var asset in items)
				{
					asset.ColorTagId1 = colors[0]; asset.ColorTagId2 = colors[1]; asset.ColorTagId3 = colors[2];
					asset.FeatureTagId1 = features[0]; asset.FeatureTagId2 = features[1]; asset.FeatureTagId3 = features[2];
					asset.FeatureTagId4 = features[3]; asset.FeatureTagId5 = features[4]; asset.FeatureTagId6 = features[5];
					asset.Save();
				}
			}
			else if (product.PropsId > 0 && _propsDict.TryGetValue(product.PropsId, out props))
			{
				props.ColorTagId1 = colors[0]; props.ColorTagId2 = colors[1]; props.ColorTagId3 = colors[2];
				props.FeatureTagId1 = features[0]; props.FeatureTagId2 = features[1]; props.FeatureTagId3 = features[2];
				props.FeatureTagId4 = features[3]; props.FeatureTagId5 = features[4]; props.FeatureTagId6 = features[5];
				props.Save();
			}
		}

		private int ColorTagId(Product product, string name)
		{
			// A null name means no tag, 0; any other name must equal a DisplayName exactly, case
			// included.
			if (name == null)
				return 0;
			if (!_colorTagDict.ContainsKey(name))
				throw new Exception("ProductId: " + product.ProductId + " - ColorTag does not exist: " + name);
			return _colorTagDict[name].ColorTagId;
		}

		private int FeatureTagId(Product product, string name)
		{
			// Same rule as ColorTagId, checked against the feature tags.
			if (name == null)
				return 0;
			if (!_featureTagDict.ContainsKey(name))
				throw new Exception("ProductId: " + product.ProductId + " - FeatureTag does not exist: " + name);
			return _featureTagDict[name].FeatureTagId;
		}
	}
}
