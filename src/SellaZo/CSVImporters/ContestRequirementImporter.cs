/*
 * Loads contest requirements from a CSV file into SQLite and turns stored requirements back into
 * readable sentences. Import caches fifteen lookup tables as name-to-entity dictionaries. It then
 * resolves up to four requirement slots for each CSV row marked for import. Each slot is parsed
 * three ways (fashion; boutique stock, staff or mannequin; boutique furniture), and the importer
 * writes one ContestRequirement per slot plus one ContestRequirementContent per condition that is
 * set. The Connection field that Import stores is shared state, because the text helpers used by
 * GenerateRequirementMessage query through it, so Import must run before messages are generated.
 * Update re-reads the same CSV only to refresh the end time and text fields of contests that
 * already exist.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text.RegularExpressions;

using EvdaFen.Data;

using SellaZo.Models.DB;

namespace SellaZo.CSVImporters {
	/// <summary>
	/// Reads ContestReqirementRecord rows through the base class's csvContext, csvFileDescription
	/// and CsvFilePath, and uses its ParseInt in Update. The dictionaries below are filled only by
	/// Import(SQLiteConnection), so no _get* lookup helper may run before it.
	/// </summary>
	public class ContestRequirementImporter : CsvImporter {
		/// <summary>
		/// Set by Import(SQLiteConnection) and read by _getFashionElement and _getFurnitureElement.
		/// GenerateRequirementMessage takes its own connection argument, yet it still depends on
		/// this field through those two helpers.
		/// </summary>
		private SQLiteConnection Connection;

		/// <summary>
		/// Name-keyed caches that turn CSV cells into ids. Each is keyed by the column Import
		/// passes to ToDictionary, and the default string comparer is ordinal and case-sensitive,
		/// so CSV names must match the stored names exactly.
		/// </summary>
		private Dictionary<string, Brand> _brandDictionary;
		private Dictionary<string, SpecialDeal> _specialDealDictionary;
		private Dictionary<string, MysterySet> _mysterySetDictionary;
		private Dictionary<string, Manufacturer> _manufacturerDictionary;
		private Dictionary<string, FurnitureType> _furnitureTypeDictionary;
		private Dictionary<string, Category> categoryDictionary;
		private Dictionary<string, Product> productDictionary;
		private Dictionary<string, YouCustomization> youDictionary;
		private Dictionary<string, MetaCategory> metaCategoryDictionary;
		private Dictionary<string, ColorTag> colorTagDictionary;
		private Dictionary<string, FeatureTag> featureTagDictionary;
		private Dictionary<string, Furniture> furnitureDictionary;
		private Dictionary<string, Wallpaper> wallpaperDictionary;
		private Dictionary<string, FloorTile> floorTileDictionary;
		private Dictionary<string, Boutique> boutiqueDictionary;

		DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public ContestRequirementImporter(string csvFilename) : base(csvFilename) {
		}

		public override void Import() {
		}

		/// <summary>
		/// The caches are built before the record loop and outside its try block. A duplicate or
		/// null key in any table therefore makes ToDictionary throw and ends the whole import
		/// before any CSV row is read. Once the caches exist, rows are handled one at a time.
		/// </summary>
		public void Import(SQLiteConnection connection) {
			Connection = connection;

			_brandDictionary = Connection.Table<Brand>().ToDictionary(x => x.DisplayName);
			// Special deals are keyed by DealName and boutiques by BoutiqueName. The other tables
			// here use DisplayName or Name.
			_specialDealDictionary = Connection.Table<SpecialDeal>().ToDictionary(x => x.DealName);
			_mysterySetDictionary = Connection.Table<MysterySet>().ToDictionary(x => x.DisplayName);
			_manufacturerDictionary = Connection.Table<Manufacturer>().ToDictionary(x => x.DisplayName);
			_furnitureTypeDictionary = Connection.Table<FurnitureType>().ToDictionary(x => x.DisplayName);

			categoryDictionary = Connection.Table<Category>().ToDictionary(x => x.DisplayName);
			// Products and YouCustomization entries are keyed by Name.
			// _getItemIDwithProductOrYouCust searches both, so an item cell may name either kind.
			productDictionary = Connection.Table<Product>().ToDictionary(x => x.Name);
			youDictionary = Connection.Table<YouCustomization>().ToDictionary(x => x.Name);
			metaCategoryDictionary = Connection.Table<MetaCategory>().ToDictionary(x => x.DisplayName);

			colorTagDictionary = Connection.Table<ColorTag>().ToDictionary(x => x.DisplayName);
			featureTagDictionary = Connection.Table<FeatureTag>().ToDictionary(x => x.DisplayName);
			furnitureDictionary = Connection.Table<Furniture>().ToDictionary(x => x.DisplayName);
			wallpaperDictionary = Connection.Table<Wallpaper>().ToDictionary(x => x.DisplayName);
			floorTileDictionary = Connection.Table<FloorTile>().ToDictionary(x => x.DisplayName);
			boutiqueDictionary = Connection.Table<Boutique>().ToDictionary(x => x.BoutiqueName);

			var csvRecords = csvContext.Read<ContestReqirementRecord>(CsvFilePath, csvFileDescription);
			foreach (var record in csvRecords) {
				// Only rows whose Import column is "Y" in any letter case are imported. The null
				// check comes first so that ToUpper is never called on a null cell.
				if(record.Import != null && record.Import.ToUpper() == "Y") {
					try {
						// Each row is isolated: an exception from a lookup or an insert is logged
						// with the row's contest id, and the loop continues with the next row.
						// _importRequirements resolves every name before its first Create, so an
						// unknown name writes nothing for that row. A failure during the inserts
						// can still leave earlier slots of the row written.
						_importTestRequirement(record);
					} catch(Exception e) {
						Debug.LogError("Contest id: " + record.ContestId + "have Exception");
						Debug.LogException(e);
					}
				}
			}
		}
		private void _printAllMessages() {
			string result = "All Contests with Requirements: \n";

			List<ContestRequirement> AllRequirements = Connection.Table<ContestRequirement>().ToList();
			List<int> allContestIdWithRequirement = new List<int>();
			foreach(ContestRequirement cr in AllRequirements) {
				if(!allContestIdWithRequirement.Contains(cr.ContestId))
					allContestIdWithRequirement.Add(cr.ContestId);
			}

			foreach(int contestId in allContestIdWithRequirement) {
				try {
				result += string.Format("ContestId {0}: ", contestId);
				List<ContestRequirement> requirements = AllRequirements.Where(x => x.ContestId == contestId).ToList();
				result += string.Format("{0} requirements :", requirements.Count);
				foreach(ContestRequirement requirement in requirements) {
					result += "\n";
					result += GenerateRequirementMessage(Connection, requirement);
				}
				result += "\n\n";
				}catch(Exception e) {
						Debug.LogError("Contest id GenerateRequirementMessage: " + contestId + "have Exception");
						Debug.LogException(e);
					}
							
			}

			Debug.Log(result);
		}

		/// <summary>
		/// Per-row entry point called by Import; it forwards the record to _importRequirements
		/// unchanged.
		/// </summary>
		private void _importTestRequirement(ContestReqirementRecord record) {
			_importRequirements(record);
		}

		/// <summary>
		/// Only the exact, case-sensitive text "No" gives false. Empty, null and any other text,
		/// including "no", give true, so reuse is allowed unless the cell refuses it in that exact
		/// spelling.
		/// </summary>
		private void _getAllowReuse(string isAllowReuse, out bool result) {
			if(isAllowReuse == "No") {
				result = false;
			} else if(isAllowReuse == string.Empty) {
				result = true;
			} else {
				result = true;
			}
		}

		/// <summary>
		/// "yes" in any letter case gives true, and null or any other text gives false. Uniqueness
		/// is therefore opt-in, which is the reverse of the default in _getAllowReuse.
		/// </summary>
		private void _getUnique(string isUnique, out bool result) {
			if(isUnique != null) {
				if(isUnique.ToLower() == "yes") {
					result = true;
				} else {
					result = false;
				}
			} else {
				result = false;
			}
		}

		/// <summary>
		/// Resolves one brand cell into at most one of three ids and leaves the other two at zero.
		/// Names are tried in a fixed order: mystery set, special deal, brand, manufacturer, so a
		/// name found in several tables takes the first match. When isBoutiqueChallenge is true the
		/// Brand table is skipped, and a manufacturer of the same name fills brandId instead. An
		/// unknown name leaves all three ids at zero without throwing, unlike the single-table
		/// helpers below.
		/// </summary>
		private void _getBrandCollectionOrDeal(bool isBoutiqueChallenge, string displayName, out int brandId, out int collectionId, out int dealId) {
			brandId = 0;
			collectionId = 0;
			dealId = 0;
			// A null or empty cell means the slot has no brand, collection or deal condition, so
			// the zeros assigned above stand.
			if(displayName != null && !displayName.Equals(string.Empty) && !displayName.Equals(string.Empty)) {
				if(_mysterySetDictionary.ContainsKey(displayName)) {
					// Every branch first confirms that its dictionary holds the name, so the
					// throwing branches of the called helpers are never reached from this method.
					_getCollection(displayName, out collectionId);
				} else if(_specialDealDictionary.ContainsKey(displayName)) {
					_getDeal(displayName, out dealId);
				} else if(_brandDictionary.ContainsKey(displayName) && !isBoutiqueChallenge) {
					_getBrand(displayName, out brandId);
				} else if(_manufacturerDictionary.ContainsKey(displayName)) {
					_getManufacturer(displayName, out brandId);
				}
			}
		}

		/// <summary>
		/// Pattern shared by the _get* id lookups below. A null name means the column is unused and
		/// yields 0. A known name yields its id. Any other name throws, which rejects the whole CSV
		/// row, and Import logs it.
		/// </summary>
		private void _getBrand(string displayName, out int brandId) {
			if(displayName == null) {
				brandId = 0;
				return;
			}
			if(_brandDictionary.ContainsKey(displayName)) {
				brandId = _brandDictionary[displayName].BrandId;
			} else {
				brandId = 0;
				throw new System.Exception("Brand Not Found: " + displayName);
			}
		}

		/// <summary>
		/// Special deals are matched on DealName. The resulting id is stored as DealId and, in
		/// content rows, under the "Deal" label.
		/// </summary>
		private void _getDeal(string displayName, out int dealId) {
			if(displayName == null) {
				dealId = 0;
				return;
			}
			if(_specialDealDictionary.ContainsKey(displayName)) {
				dealId = _specialDealDictionary[displayName].SpecialDealId;
			} else {
				dealId = 0;
				throw new System.Exception("Deal Not Found: " + displayName);
			}
		}

		/// <summary>
		/// Collections resolve to MysterySet ids. These are written as "Collection" content and
		/// read back from MysterySet in both text helpers.
		/// </summary>
		private void _getCollection(string displayName, out int collectionId) {
			if(displayName == null) {
				collectionId = 0;
				return;
			}
			if(_mysterySetDictionary.ContainsKey(displayName)) {
				collectionId = _mysterySetDictionary[displayName].MysterySetId;
			} else {
				collectionId = 0;
				throw new System.Exception("Collection Not Found: " + displayName);
			}
		}

		/// <summary>
		/// Writes into the caller's brandId slot. For boutique furniture slots, a "Brand" content
		/// may therefore hold a Manufacturer id, which _getFurnitureElement reads back from the
		/// Manufacturer table.
		/// </summary>
		private void _getManufacturer(string displayName, out int manufacturerId) {
			if(displayName == null) {
				manufacturerId = 0;
				return;
			}
			if(_manufacturerDictionary.ContainsKey(displayName)) {
				manufacturerId = _manufacturerDictionary[displayName].ManufacturerId;
			} else {
				manufacturerId = 0;
				throw new System.Exception("Manufacturer Not Found: " + displayName);
			}
		}

		/// <summary>
		/// Only the exact text "Yes" marks an award-item condition. Unlike _getUnique this match is
		/// case-sensitive, so "yes" and "YES" give false.
		/// </summary>
		private void _getIsAwardItem(string isAwardItem, out bool result) {
			if(isAwardItem == null) {
				result = false;
				return;
			}
			if(isAwardItem == "Yes") {
				result = true;
			} else {
				result = false;
			}
		}

		/// <summary>
		/// Used by every slot kind. A nonzero result also keeps a stored requirement from being
		/// reported as incomplete by the final check in _importRequirements, even if it has no
		/// content rows.
		/// </summary>
		private void _getMetaCategory(string displayName, out int metaCategoryId) {
			if(displayName == null) {
				metaCategoryId = 0;
				return;
			}
			if(metaCategoryDictionary.ContainsKey(displayName)) {
				metaCategoryId = metaCategoryDictionary[displayName].MetaCategoryId;
			} else {
				metaCategoryId = 0;
				throw new System.Exception("MetaCategory Not Found: " + displayName);
			}
		}

		/// <summary>
		/// Boutique ids are used only by furniture slots. They go straight onto the requirement row
		/// as BoutiqueId and BoutiqueIdOr rather than into content rows.
		/// </summary>
		private void _getBoutique(string displayName, out int boutiqueId) {
			if(displayName == null) {
				boutiqueId = 0;
				return;
			}
			if(boutiqueDictionary.ContainsKey(displayName)) {
				boutiqueId = boutiqueDictionary[displayName].BoutiqueId;
			} else {
				boutiqueId = 0;
				throw new System.Exception("Boutique Not Found: " + displayName);
			}
		}

		/// <summary>
		/// Category ids fill the "Type" content of fashion and stock/staff/mannequin slots.
		/// Furniture slots fill the same field through _getFurnitureTypeId instead, and the two
		/// text helpers read "Type" from Category or FurnitureType to match.
		/// </summary>
		private void _getCategory(string displayName, out int categoryId) {
			if(displayName == null) {
				categoryId = 0;
				return;
			}
			if(categoryDictionary.ContainsKey(displayName)) {
				categoryId = categoryDictionary[displayName].CategoryId;
			} else {
				categoryId = 0;
				throw new System.Exception("Category Not Found: " + displayName);
			}
		}

		/// <summary>
		/// Furniture types go into the CategoryId fields of BoutiqueFurnitureRequirementParam. As a
		/// result, "Type" content means a FurnitureType id for BoutiqueFurniture requirements.
		/// </summary>
		private void _getFurnitureTypeId(string displayName, out int fTypeId) {
			if(displayName == null) {
				fTypeId = 0;
				return;
			}
			if(_furnitureTypeDictionary.ContainsKey(displayName)) {
				fTypeId = _furnitureTypeDictionary[displayName].FurnitureTypeId;
			} else {
				fTypeId = 0;
				throw new System.Exception("FurnitureType Not Found: " + displayName);
			}
		}

		/// <summary>
		/// Product names are checked before YouCustomization names, so a name present in both
		/// tables yields the Product's ItemId. An unknown name throws with a "Product" message,
		/// even though both tables were searched.
		/// </summary>
		private void _getItemIDwithProductOrYouCust(string displayName, out int itemId) {
			if(displayName == null) {
				itemId = 0;
				return;
			}
			if(productDictionary.ContainsKey(displayName)) {
				itemId = productDictionary[displayName].ItemId;
			} else if(youDictionary.ContainsKey(displayName)) {
				itemId = youDictionary[displayName].ItemId;
			} else {
				itemId = 0;
				throw new System.Exception("Product Not Found: " + displayName);
			}
		}

		/// <summary>
		/// Color tags are shared by all three slot kinds and are stored under the "Color" label.
		/// </summary>
		private void _getColorTagId(string displayName, out int colorTagId) {
			if(displayName == null) {
				colorTagId = 0;
				return;
			}
			if(colorTagDictionary.ContainsKey(displayName)) {
				colorTagId = colorTagDictionary[displayName].ColorTagId;
			} else {
				colorTagId = 0;
				throw new System.Exception("Color Tag Not Found: " + displayName);
			}
		}

		/// <summary>
		/// Unlike the other lookups, an unknown feature name yields 0 instead of throwing. The row
		/// still imports and simply gets no feature condition for that alternative.
		/// </summary>
		private void _getFeatureTagId(string displayName, out int featureTagId) {
			if(displayName == null) {
				featureTagId = 0;
				return;
			}
			if(featureTagDictionary.ContainsKey(displayName)) {
				featureTagId = featureTagDictionary[displayName].FeatureTagId;
			} else {
				featureTagId = 0;
			}
		}

		/// <summary>
		/// Also resolves the mannequin column of stock/staff/mannequin slots. MannequinId therefore
		/// holds a Furniture id, which GenerateRequirementMessage later looks up by FurnitureId to
		/// name the mannequin.
		/// </summary>
		private void _getFurnitureId(string displayName, out int furnitureId) {
			if(displayName == null) {
				furnitureId = 0;
				return;
			}
			if(furnitureDictionary.ContainsKey(displayName)) {
				furnitureId = furnitureDictionary[displayName].FurnitureId;
			} else {
				furnitureId = 0;
				throw new System.Exception("Furniture Not Found: " + displayName);
			}
		}

		/// <summary>
		/// Wallpaper ids appear only in furniture slots and are stored under the "Wallpaper" label.
		/// </summary>
		private void _getWallpaperId(string displayName, out int wallpaperId) {
			if(displayName == null) {
				wallpaperId = 0;
				return;
			}
			if(wallpaperDictionary.ContainsKey(displayName)) {
				wallpaperId = wallpaperDictionary[displayName].WallpaperId;
			} else {
				wallpaperId = 0;
				throw new System.Exception("Wallpaper Not Found: " + displayName);
			}
		}

		/// <summary>
		/// Floor tile ids appear only in furniture slots and are stored under the "FloorTile"
		/// label.
		/// </summary>
		private void _getFloorTileId(string displayName, out int floorTileId) {
			if(displayName == null) {
				floorTileId = 0;
				return;
			}
			if(floorTileDictionary.ContainsKey(displayName)) {
				floorTileId = floorTileDictionary[displayName].FloorTileId;
			} else {
				floorTileId = 0;
				throw new System.Exception("FloorTile Not Found: " + displayName);
			}
		}

		/// <summary>
		/// Parsed values for one fashion slot. Every int id uses 0 for "not set". Each XxxIdOr is
		/// an alternative that satisfies the same condition and is stored as IntValueOr next to
		/// IntValue in one content row.
		/// </summary>
		public struct FashionRequirementParam {
			public int Quantity;
			public bool AllowReuse;
			public int BrandId;
			public int BrandIdOr;
			public int CollectionId;
			public int CollectionIdOr;
			public int DealId;
			public int DealIdOr;
			public bool IsAwardItem;
			public int MetaCategoryId;
			public int MetaCategoryIdOr;
			public int CategoryId;
			public int CategoryIdOr;
			public int ItemId;
			public int ItemIdOr;
			public int ColorId;
			public int ColorIdOr;
			public int FeatureId;
			public int FeatureIdOr;
		}

		/// <summary>
		/// Parsed values for one stock, staff or mannequin slot. Type selects which quantity field
		/// becomes ContestRequirement.Quantity or DressupQuantity, as decided in the switch inside
		/// _importRequirements.
		/// </summary>
		public struct BoutiqueStockStaffMannequinRequirementParam {
			public string Type;
			public int TypeId;
			public int StaffQuantity;
			public int StockQuantity;
			public bool NeedUnique;
			public int MannequinQuantity;
			public int MannequinId;
			public int Quantity;
			public int BrandId;
			public int BrandIdOr;
			public int CollectionId;
			public int CollectionIdOr;
			public int DealId;
			public int DealIdOr;
			public bool IsAwardItem;
			public int MetaCategoryId;
			public int MetaCategoryIdOr;
			public int CategoryId;
			public int CategoryIdOr;
			public int ItemId;
			public int ItemIdOr;
			public int ColorId;
			public int ColorIdOr;
			public int FeatureId;
			public int FeatureIdOr;
		}

		/// <summary>
		/// Parsed values for one boutique furniture slot. CategoryId and CategoryIdOr hold
		/// FurnitureType ids here, and BrandId may hold a Manufacturer id when the slot's meta
		/// category is furniture-type. There is a single MetaCategoryId, with no alternative.
		/// </summary>
		public struct BoutiqueFurnitureRequirementParam {
			public int MetaCategoryId;
			public int Qty;
			public bool NeedUnique;
			public int BoutiqueId;
			public int BoutiqueIdOr;
			public int BrandId;
			public int BrandIdOr;
			public int CollectionId;
			public int CollectionIdOr;
			public int DealId;
			public int DealIdOr;
			public int CategoryId;
			public int CategoryIdOr;
			public int FurnitureId;
			public int FurnitureIdOr;
			public int WallpaperId;
			public int WallpaperIdOr;
			public int FloorTileId;
			public int FloorTileIdOr;
			public int ColorId;
			public int ColorIdOr;
			public int FeatureId;
			public int FeatureIdOr;
		}

		private string RemovePrecent(string context) {
			return Regex.Replace(context, @"[^\w\s.!,()#$=%&*?^_-]:+", string.Empty);
		}

		/// <summary>
		/// Exact, case-sensitive match on three meta category names; null gives false. A true
		/// result makes _getBrandCollectionOrDeal skip the Brand table so the cell resolves through
		/// Manufacturer. This matches _getFurnitureElement, which reads "Brand" content from
		/// Manufacturer.
		/// </summary>
		public bool IsFurnitureTypeMetaCategory(string meta) {
			return ( meta == "Furniture" || meta == "Wall and Floor" || meta == "Display");
		}

		/// <summary>
		/// Turns one CSV row into up to four ContestRequirement rows. It runs in three phases: all
		/// name lookups, any of which may throw; the loop that decides which kind each slot holds;
		/// and the inserts with their content rows. A final consistency check follows.
		/// </summary>
		private void _importRequirements(ContestReqirementRecord record) {


			int contestId = 0;

			// A non-numeric ContestId makes TryParse leave contestId at 0, and the row's
			// requirements are still written under contest 0.
			int.TryParse(record.ContestId, out contestId);

			// The Req1 to Req4 descriptions become each slot's Message, whichever of the three
			// kinds that slot turns out to be.
			string[] desction = new string[4];
			FashionRequirementParam[] F = new FashionRequirementParam[4];
			bool[] isFRequirement = new bool[4];

			desction[0] = record.Req1Description;
			desction[1] = record.Req2Description;
			desction[2] = record.Req3Description;
			desction[3] = record.Req4Description;


			// This TryParse result is provisional: the loop after all parsing overwrites every
			// isFRequirement entry from the parsed contents. A non-numeric quantity leaves
			// Quantity at 0.
			isFRequirement[0] = int.TryParse(record.F1Qty, out F[0].Quantity);
			_getAllowReuse(record.F1AllowReuse, out F[0].AllowReuse);
			// Passing false lets a fashion brand cell match the Brand table before Manufacturer is
			// tried.
			_getBrandCollectionOrDeal(false, record.F1Brand, out F[0].BrandId, out F[0].CollectionId, out F[0].DealId);
			_getBrandCollectionOrDeal(false, record.F1BrandOR, out F[0].BrandIdOr, out F[0].CollectionIdOr, out F[0].DealIdOr);
			_getIsAwardItem(record.F1isaward, out F[0].IsAwardItem);
			_getMetaCategory(record.F1Meta, out F[0].MetaCategoryId);
			_getMetaCategory(record.F1MetaOR, out F[0].MetaCategoryIdOr);
			_getCategory(record.F1CatSub, out F[0].CategoryId);
			_getCategory(record.F1CatSubOR, out F[0].CategoryIdOr);
			_getItemIDwithProductOrYouCust(record.F1Item, out F[0].ItemId);
			_getItemIDwithProductOrYouCust(record.F1ItemOR, out F[0].ItemIdOr);
			_getColorTagId(record.F1Color, out F[0].ColorId);
			_getColorTagId(record.F1ColorOR, out F[0].ColorIdOr);
			_getFeatureTagId(record.F1Feature, out F[0].FeatureId);
			_getFeatureTagId(record.F1FeatureOR, out F[0].FeatureIdOr);

			// Slots 2 to 4 repeat the slot 1 parsing with their own columns. A change to how one
			// fashion field is read has to be made in all four blocks.
			isFRequirement[1] = int.TryParse(record.F2Qty, out F[1].Quantity);
			_getAllowReuse(record.F2AllowReuse, out F[1].AllowReuse);
			_getBrandCollectionOrDeal(false, record.F2Brand, out F[1].BrandId, out F[1].CollectionId, out F[1].DealId);
			_getBrandCollectionOrDeal(false, record.F2BrandOR, out F[1].BrandIdOr, out F[1].CollectionIdOr, out F[1].DealIdOr);
			_getIsAwardItem(record.F2isaward, out F[1].IsAwardItem);
			_getMetaCategory(record.F2Meta, out F[1].MetaCategoryId);
			_getMetaCategory(record.F2MetaOR, out F[1].MetaCategoryIdOr);
			_getCategory(record.F2CatSub, out F[1].CategoryId);
			_getCategory(record.F2CatSubOR, out F[1].CategoryIdOr);
			_getItemIDwithProductOrYouCust(record.F2Item, out F[1].ItemId);
			_getItemIDwithProductOrYouCust(record.F2ItemOR, out F[1].ItemIdOr);
			_getColorTagId(record.F2Color, out F[1].ColorId);
			_getColorTagId(record.F2ColorOR, out F[1].ColorIdOr);
			_getFeatureTagId(record.F2Feature, out F[1].FeatureId);
			_getFeatureTagId(record.F2FeatureOR, out F[1].FeatureIdOr);

			isFRequirement[2] = int.TryParse(record.F3Qty, out F[2].Quantity);
			_getAllowReuse(record.F3AllowReuse, out F[2].AllowReuse);
			_getBrandCollectionOrDeal(false, record.F3Brand, out F[2].BrandId, out F[2].CollectionId, out F[2].DealId);
			_getBrandCollectionOrDeal(false, record.F3BrandOR, out F[2].BrandIdOr, out F[2].CollectionIdOr, out F[2].DealIdOr);
			_getIsAwardItem(record.F3isaward, out F[2].IsAwardItem);
			_getMetaCategory(record.F3Meta, out F[2].MetaCategoryId);
			_getMetaCategory(record.F3MetaOR, out F[2].MetaCategoryIdOr);
			_getCategory(record.F3CatSub, out F[2].CategoryId);
			_getCategory(record.F3CatSubOR, out F[2].CategoryIdOr);
			_getItemIDwithProductOrYouCust(record.F3Item, out F[2].ItemId);
			_getItemIDwithProductOrYouCust(record.F3ItemOR, out F[2].ItemIdOr);
			_getColorTagId(record.F3Color, out F[2].ColorId);
			_getColorTagId(record.F3ColorOR, out F[2].ColorIdOr);
			_getFeatureTagId(record.F3Feature, out F[2].FeatureId);
			_getFeatureTagId(record.F3FeatureOR, out F[2].FeatureIdOr);

			isFRequirement[3] = int.TryParse(record.F4Qty, out F[3].Quantity);
			_getAllowReuse(record.F4AllowReuse, out F[3].AllowReuse);
			_getBrandCollectionOrDeal(false, record.F4Brand, out F[3].BrandId, out F[3].CollectionId, out F[3].DealId);
			_getBrandCollectionOrDeal(false, record.F4BrandOR, out F[3].BrandIdOr, out F[3].CollectionIdOr, out F[3].DealIdOr);
			_getIsAwardItem(record.F4isaward, out F[3].IsAwardItem);
			_getMetaCategory(record.F4Meta, out F[3].MetaCategoryId);
			_getMetaCategory(record.F4MetaOR, out F[3].MetaCategoryIdOr);
			_getCategory(record.F4CatSub, out F[3].CategoryId);
			_getCategory(record.F4CatSubOR, out F[3].CategoryIdOr);
			_getItemIDwithProductOrYouCust(record.F4Item, out F[3].ItemId);
			_getItemIDwithProductOrYouCust(record.F4ItemOR, out F[3].ItemIdOr);
			_getColorTagId(record.F4Color, out F[3].ColorId);
			_getColorTagId(record.F4ColorOR, out F[3].ColorIdOr);
			_getFeatureTagId(record.F4Feature, out F[3].FeatureId);
			_getFeatureTagId(record.F4FeatureOR, out F[3].FeatureIdOr);


			// One stock/staff/mannequin candidate per slot, parsed from the B1SSM to B4SSM columns
			// regardless of whether a fashion slot already uses the same index.
			BoutiqueStockStaffMannequinRequirementParam[] BSSM = new BoutiqueStockStaffMannequinRequirementParam[4];
			bool[] isBSSMRequirement = new bool[4];

			// Provisional flag, replaced by the content check in the loop below. The auxiliary
			// quantities that follow ignore their TryParse results and fall back to 0.
			isBSSMRequirement[0] = int.TryParse(record.B1SSMQty, out BSSM[0].Quantity);
			// The raw text is kept and matched later against "Stock", "Staff" and "Mannequin" with
			// exact, case-sensitive comparison.
			BSSM[0].Type = record.B1SSMType;
			int.TryParse(record.B1SSMMannequinQty, out BSSM[0].MannequinQuantity);
			int.TryParse(record.B1SSMStockQty, out BSSM[0].StockQuantity);
			// The Req{n}NeedUnique cell is shared: the same value feeds both the
			// stock/staff/mannequin parse and the furniture parse of slot n.
			_getUnique(record.Req1NeedUnique, out BSSM[0].NeedUnique);
			int.TryParse(record.B1SSMStaffQty, out BSSM[0].StaffQuantity);
			// The mannequin column names a Furniture entry. An unknown name throws and rejects the
			// row.
			_getFurnitureId(record.B1SSMMannequinID, out BSSM[0].MannequinId);
			_getBrandCollectionOrDeal(false, record.B1SSMBrand, out BSSM[0].BrandId, out BSSM[0].CollectionId, out BSSM[0].DealId);
			_getBrandCollectionOrDeal(false, record.B1SSMBrandOR, out BSSM[0].BrandIdOr, out BSSM[0].CollectionIdOr, out BSSM[0].DealIdOr);
			_getIsAwardItem(record.B1SSMisaward, out BSSM[0].IsAwardItem);
			_getMetaCategory(record.B1SSMMeta, out BSSM[0].MetaCategoryId);
			_getMetaCategory(record.B1SSMMetaOR, out BSSM[0].MetaCategoryIdOr);
			_getCategory(record.B1SSMCatSub, out BSSM[0].CategoryId);
			_getCategory(record.B1SSMCatSubOR, out BSSM[0].CategoryIdOr);
			_getItemIDwithProductOrYouCust(record.B1SSMItem, out BSSM[0].ItemId);
			_getItemIDwithProductOrYouCust(record.B1SSMItemOR, out BSSM[0].ItemIdOr);
			_getColorTagId(record.B1SSMColor, out BSSM[0].ColorId);
			_getColorTagId(record.B1SSMColorOR, out BSSM[0].ColorIdOr);
			_getFeatureTagId(record.B1SSMFeature, out BSSM[0].FeatureId);
			_getFeatureTagId(record.B1SSMFeatureOR, out BSSM[0].FeatureIdOr);

			// Slots 2 to 4 mirror the slot 1 block with their own columns, including the shared
			// ReqNNeedUnique cell.
			isBSSMRequirement[1] = int.TryParse(record.B2SSMQty, out BSSM[1].Quantity);
			BSSM[1].Type = record.B2SSMType;
			int.TryParse(record.B2SSMMannequinQty, out BSSM[1].MannequinQuantity);
			int.TryParse(record.B2SSMStockQty, out BSSM[1].StockQuantity);
			_getUnique(record.Req2NeedUnique, out BSSM[1].NeedUnique);
			int.TryParse(record.B2SSMStaffQty, out BSSM[1].StaffQuantity);
			_getFurnitureId(record.B2SSMMannequinID, out BSSM[1].MannequinId);
			_getBrandCollectionOrDeal(false, record.B2SSMBrand, out BSSM[1].BrandId, out BSSM[1].CollectionId, out BSSM[1].DealId);
			_getBrandCollectionOrDeal(false, record.B2SSMBrandOR, out BSSM[1].BrandIdOr, out BSSM[1].CollectionIdOr, out BSSM[1].DealIdOr);
			_getIsAwardItem(record.B2SSMisaward, out BSSM[1].IsAwardItem);
			_getMetaCategory(record.B2SSMMeta, out BSSM[1].MetaCategoryId);
			_getMetaCategory(record.B2SSMMetaOR, out BSSM[1].MetaCategoryIdOr);
			_getCategory(record.B2SSMCatSub, out BSSM[1].CategoryId);
			_getCategory(record.B2SSMCatSubOR, out BSSM[1].CategoryIdOr);
			_getItemIDwithProductOrYouCust(record.B2SSMItem, out BSSM[1].ItemId);
			_getItemIDwithProductOrYouCust(record.B2SSMItemOR, out BSSM[1].ItemIdOr);
			_getColorTagId(record.B2SSMColor, out BSSM[1].ColorId);
			_getColorTagId(record.B2SSMColorOR, out BSSM[1].ColorIdOr);
			_getFeatureTagId(record.B2SSMFeature, out BSSM[1].FeatureId);
			_getFeatureTagId(record.B2SSMFeatureOR, out BSSM[1].FeatureIdOr);

			isBSSMRequirement[2] = int.TryParse(record.B3SSMQty, out BSSM[2].Quantity);
			BSSM[2].Type = record.B3SSMType;
			int.TryParse(record.B3SSMMannequinQty, out BSSM[2].MannequinQuantity);
			int.TryParse(record.B3SSMStockQty, out BSSM[2].StockQuantity);
			_getUnique(record.Req3NeedUnique, out BSSM[2].NeedUnique);
			int.TryParse(record.B3SSMStaffQty, out BSSM[2].StaffQuantity);
			_getFurnitureId(record.B3SSMMannequinID, out BSSM[2].MannequinId);
			_getBrandCollectionOrDeal(false, record.B3SSMBrand, out BSSM[2].BrandId, out BSSM[2].CollectionId, out BSSM[2].DealId);
			_getBrandCollectionOrDeal(false, record.B3SSMBrandOR, out BSSM[2].BrandIdOr, out BSSM[2].CollectionIdOr, out BSSM[2].DealIdOr);
			_getIsAwardItem(record.B3SSMisaward, out BSSM[2].IsAwardItem);
			_getMetaCategory(record.B3SSMMeta, out BSSM[2].MetaCategoryId);
			_getMetaCategory(record.B3SSMMetaOR, out BSSM[2].MetaCategoryIdOr);
			_getCategory(record.B3SSMCatSub, out BSSM[2].CategoryId);
			_getCategory(record.B3SSMCatSubOR, out BSSM[2].CategoryIdOr);
			_getItemIDwithProductOrYouCust(record.B3SSMItem, out BSSM[2].ItemId);
			_getItemIDwithProductOrYouCust(record.B3SSMItemOR, out BSSM[2].ItemIdOr);
			_getColorTagId(record.B3SSMColor, out BSSM[2].ColorId);
			_getColorTagId(record.B3SSMColorOR, out BSSM[2].ColorIdOr);
			_getFeatureTagId(record.B3SSMFeature, out BSSM[2].FeatureId);
			_getFeatureTagId(record.B3SSMFeatureOR, out BSSM[2].FeatureIdOr);

			isBSSMRequirement[3] = int.TryParse(record.B4SSMQty, out BSSM[3].Quantity);
			BSSM[3].Type = record.B4SSMType;
			int.TryParse(record.B4SSMMannequinQty, out BSSM[3].MannequinQuantity);
			int.TryParse(record.B4SSMStockQty, out BSSM[3].StockQuantity);
			_getUnique(record.Req4NeedUnique, out BSSM[3].NeedUnique);
			int.TryParse(record.B4SSMStaffQty, out BSSM[3].StaffQuantity);
			_getFurnitureId(record.B4SSMMannequinID, out BSSM[3].MannequinId);
			_getBrandCollectionOrDeal(false, record.B4SSMBrand, out BSSM[3].BrandId, out BSSM[3].CollectionId, out BSSM[3].DealId);
			_getBrandCollectionOrDeal(false, record.B4SSMBrandOR, out BSSM[3].BrandIdOr, out BSSM[3].CollectionIdOr, out BSSM[3].DealIdOr);
			_getIsAwardItem(record.B4SSMisaward, out BSSM[3].IsAwardItem);
			_getMetaCategory(record.B4SSMMeta, out BSSM[3].MetaCategoryId);
			_getMetaCategory(record.B4SSMMetaOR, out BSSM[3].MetaCategoryIdOr);
			_getCategory(record.B4SSMCatSub, out BSSM[3].CategoryId);
			_getCategory(record.B4SSMCatSubOR, out BSSM[3].CategoryIdOr);
			_getItemIDwithProductOrYouCust(record.B4SSMItem, out BSSM[3].ItemId);
			_getItemIDwithProductOrYouCust(record.B4SSMItemOR, out BSSM[3].ItemIdOr);
			_getColorTagId(record.B4SSMColor, out BSSM[3].ColorId);
			_getColorTagId(record.B4SSMColorOR, out BSSM[3].ColorIdOr);
			_getFeatureTagId(record.B4SSMFeature, out BSSM[3].FeatureId);
			_getFeatureTagId(record.B4SSMFeatureOR, out BSSM[3].FeatureIdOr);

			// One boutique furniture candidate per slot. It is used only when neither a fashion
			// nor a stock/staff/mannequin kind claims that index.
			BoutiqueFurnitureRequirementParam[] BFacilityR = new BoutiqueFurnitureRequirementParam[4];
			bool[] isBFacilityRequirement = new bool[4];

			// Provisional, like the other TryParse flags. A non-numeric quantity leaves Qty at 0.
			isBFacilityRequirement[0] = int.TryParse(record.B1Qty, out BFacilityR[0].Qty);
			_getUnique(record.Req1NeedUnique, out BFacilityR[0].NeedUnique);
			_getBoutique(record.B1Boutique, out BFacilityR[0].BoutiqueId);
			_getBoutique(record.B1BoutiqueOR, out BFacilityR[0].BoutiqueIdOr);
			_getMetaCategory(record.B1Meta, out BFacilityR[0].MetaCategoryId);
			// The meta cell is read as text a second time to choose the brand lookup. For
			// "Furniture", "Wall and Floor" or "Display" metas, brand names resolve as
			// manufacturers, which _getFurnitureElement reads back from Manufacturer.
			_getBrandCollectionOrDeal(IsFurnitureTypeMetaCategory(record.B1Meta), record.B1Brand, out BFacilityR[0].BrandId, out BFacilityR[0].CollectionId, out BFacilityR[0].DealId);
			_getBrandCollectionOrDeal(IsFurnitureTypeMetaCategory(record.B1Meta), record.B1BrandOR, out BFacilityR[0].BrandIdOr, out BFacilityR[0].CollectionIdOr, out BFacilityR[0].DealIdOr);
			// Furniture sub-categories resolve through FurnitureType, not Category, into the
			// CategoryId fields.
			_getFurnitureTypeId(record.B1CatSub, out BFacilityR[0].CategoryId);
			_getFurnitureTypeId(record.B1CatSubOR, out BFacilityR[0].CategoryIdOr);
			_getFurnitureId(record.B1Furni, out BFacilityR[0].FurnitureId);
			_getFurnitureId(record.B1FurniOR, out BFacilityR[0].FurnitureIdOr);
			_getWallpaperId(record.B1Wall, out BFacilityR[0].WallpaperId);
			_getWallpaperId(record.B1WallOR, out BFacilityR[0].WallpaperIdOr);
			_getFloorTileId(record.B1Tile, out BFacilityR[0].FloorTileId);
			_getFloorTileId(record.B1TileOR, out BFacilityR[0].FloorTileIdOr);
			_getColorTagId(record.B1Color, out BFacilityR[0].ColorId);
			_getColorTagId(record.B1ColorOR, out BFacilityR[0].ColorIdOr);
			_getFeatureTagId(record.B1Feature, out BFacilityR[0].FeatureId);
			_getFeatureTagId(record.B1FeatureOR, out BFacilityR[0].FeatureIdOr);


			// Slots 2 to 4 mirror the slot 1 furniture block with their own columns.
			isBFacilityRequirement[1] = int.TryParse(record.B2Qty, out BFacilityR[1].Qty);
			_getUnique(record.Req2NeedUnique, out BFacilityR[1].NeedUnique);
			_getBoutique(record.B2Boutique, out BFacilityR[1].BoutiqueId);
			_getBoutique(record.B2BoutiqueOR, out BFacilityR[1].BoutiqueIdOr);
			_getMetaCategory(record.B2Meta, out BFacilityR[1].MetaCategoryId);
			_getBrandCollectionOrDeal(IsFurnitureTypeMetaCategory(record.B2Meta), record.B2Brand, out BFacilityR[1].BrandId, out BFacilityR[1].CollectionId, out BFacilityR[1].DealId);
			_getBrandCollectionOrDeal(IsFurnitureTypeMetaCategory(record.B2Meta), record.B2BrandOR, out BFacilityR[1].BrandIdOr, out BFacilityR[1].CollectionIdOr, out BFacilityR[1].DealIdOr);
			_getFurnitureTypeId(record.B2CatSub, out BFacilityR[1].CategoryId);
			_getFurnitureTypeId(record.B2CatSubOR, out BFacilityR[1].CategoryIdOr);
			_getFurnitureId(record.B2Furni, out BFacilityR[1].FurnitureId);
			_getFurnitureId(record.B2FurniOR, out BFacilityR[1].FurnitureIdOr);
			_getWallpaperId(record.B2Wall, out BFacilityR[1].WallpaperId);
			_getWallpaperId(record.B2WallOR, out BFacilityR[1].WallpaperIdOr);
			_getFloorTileId(record.B2Tile, out BFacilityR[1].FloorTileId);
			_getFloorTileId(record.B2TileOR, out BFacilityR[1].FloorTileIdOr);
			_getColorTagId(record.B2Color, out BFacilityR[1].ColorId);
			_getColorTagId(record.B2ColorOR, out BFacilityR[1].ColorIdOr);
			_getFeatureTagId(record.B2Feature, out BFacilityR[1].FeatureId);
			_getFeatureTagId(record.B2FeatureOR, out BFacilityR[1].FeatureIdOr);


			isBFacilityRequirement[2] = int.TryParse(record.B3Qty, out BFacilityR[2].Qty);
			_getUnique(record.Req3NeedUnique, out BFacilityR[2].NeedUnique);
			_getBoutique(record.B3Boutique, out BFacilityR[2].BoutiqueId);
			_getBoutique(record.B3BoutiqueOR, out BFacilityR[2].BoutiqueIdOr);
			_getMetaCategory(record.B3Meta, out BFacilityR[2].MetaCategoryId);
			_getBrandCollectionOrDeal(IsFurnitureTypeMetaCategory(record.B3Meta), record.B3Brand, out BFacilityR[2].BrandId, out BFacilityR[2].CollectionId, out BFacilityR[2].DealId);
			_getBrandCollectionOrDeal(IsFurnitureTypeMetaCategory(record.B3Meta), record.B3BrandOR, out BFacilityR[2].BrandIdOr, out BFacilityR[2].CollectionIdOr, out BFacilityR[2].DealIdOr);
			_getFurnitureTypeId(record.B3CatSub, out BFacilityR[2].CategoryId);
			_getFurnitureTypeId(record.B3CatSubOR, out BFacilityR[2].CategoryIdOr);
			_getFurnitureId(record.B3Furni, out BFacilityR[2].FurnitureId);
			_getFurnitureId(record.B3FurniOR, out BFacilityR[2].FurnitureIdOr);
			_getWallpaperId(record.B3Wall, out BFacilityR[2].WallpaperId);
			_getWallpaperId(record.B3WallOR, out BFacilityR[2].WallpaperIdOr);
			_getFloorTileId(record.B3Tile, out BFacilityR[2].FloorTileId);
			_getFloorTileId(record.B3TileOR, out BFacilityR[2].FloorTileIdOr);
			_getColorTagId(record.B3Color, out BFacilityR[2].ColorId);
			_getColorTagId(record.B3ColorOR, out BFacilityR[2].ColorIdOr);
			_getFeatureTagId(record.B3Feature, out BFacilityR[2].FeatureId);
			_getFeatureTagId(record.B3FeatureOR, out BFacilityR[2].FeatureIdOr);


			isBFacilityRequirement[3] = int.TryParse(record.B4Qty, out BFacilityR[3].Qty);
			_getUnique(record.Req4NeedUnique, out BFacilityR[3].NeedUnique);
			_getBoutique(record.B4Boutique, out BFacilityR[3].BoutiqueId);
			_getBoutique(record.B4BoutiqueOR, out BFacilityR[3].BoutiqueIdOr);
			_getMetaCategory(record.B4Meta, out BFacilityR[3].MetaCategoryId);
			_getBrandCollectionOrDeal(IsFurnitureTypeMetaCategory(record.B4Meta), record.B4Brand, out BFacilityR[3].BrandId, out BFacilityR[3].CollectionId, out BFacilityR[3].DealId);
			_getBrandCollectionOrDeal(IsFurnitureTypeMetaCategory(record.B4Meta), record.B4BrandOR, out BFacilityR[3].BrandIdOr, out BFacilityR[3].CollectionIdOr, out BFacilityR[3].DealIdOr);
			_getFurnitureTypeId(record.B4CatSub, out BFacilityR[3].CategoryId);
			_getFurnitureTypeId(record.B4CatSubOR, out BFacilityR[3].CategoryIdOr);
			_getFurnitureId(record.B4Furni, out BFacilityR[3].FurnitureId);
			_getFurnitureId(record.B4FurniOR, out BFacilityR[3].FurnitureIdOr);
			_getWallpaperId(record.B4Wall, out BFacilityR[3].WallpaperId);
			_getWallpaperId(record.B4WallOR, out BFacilityR[3].WallpaperIdOr);
			_getFloorTileId(record.B4Tile, out BFacilityR[3].FloorTileId);
			_getFloorTileId(record.B4TileOR, out BFacilityR[3].FloorTileIdOr);
			_getColorTagId(record.B4Color, out BFacilityR[3].ColorId);
			_getColorTagId(record.B4ColorOR, out BFacilityR[3].ColorIdOr);
			_getFeatureTagId(record.B4Feature, out BFacilityR[3].FeatureId);
			_getFeatureTagId(record.B4FeatureOR, out BFacilityR[3].FeatureIdOr);

			int i;
			// A slot counts as a given kind when any of its parsed fields differs from its
			// default. For example, a fashion slot with only a Color cell resolving to id 5 has
			// ColorId 5, so isFRequirement becomes true even with a blank quantity. Resolved
			// fields that are all zero mark the slot as absent.
			for(i = 0; i < 4; i++) {
				isFRequirement[i] = !(
					F[i].Quantity == 0 &&

					F[i].BrandId == 0 &&
					F[i].BrandIdOr == 0 &&

					F[i].CollectionId == 0 &&
					F[i].CollectionIdOr == 0 &&

					F[i].DealId == 0 &&
					F[i].DealIdOr == 0 &&

					F[i].IsAwardItem == false &&

					F[i].MetaCategoryId == 0 &&
					F[i].MetaCategoryIdOr == 0 &&

					F[i].CategoryId == 0 &&
					F[i].CategoryIdOr == 0 &&

					F[i].ItemId == 0 &&
					F[i].ItemIdOr == 0 &&

					F[i].ColorId == 0 &&
					F[i].ColorIdOr == 0 &&

					F[i].FeatureId == 0 &&
					F[i].FeatureIdOr == 0
				);
				// For this kind a non-null Type is enough on its own, so a slot with only a Type
				// cell counts even when every quantity and id is zero.
				isBSSMRequirement[i] = !(
					BSSM[i].Type == null &&
					BSSM[i].TypeId == 0 &&
					BSSM[i].StaffQuantity == 0 &&
					BSSM[i].StockQuantity == 0 &&
					BSSM[i].MannequinQuantity == 0 &&
					BSSM[i].MannequinId == 0 &&
					BSSM[i].Quantity == 0 &&

					BSSM[i].BrandId == 0 &&
					BSSM[i].BrandIdOr == 0 &&

					BSSM[i].CollectionId == 0 &&
					BSSM[i].CollectionIdOr == 0 &&

					BSSM[i].DealId == 0 &&
					BSSM[i].DealIdOr == 0 &&

					BSSM[i].IsAwardItem == false &&

					BSSM[i].MetaCategoryId == 0 &&
					BSSM[i].MetaCategoryIdOr == 0 &&

					BSSM[i].CategoryId == 0 &&
					BSSM[i].CategoryIdOr == 0 &&

					BSSM[i].ItemId == 0 &&
					BSSM[i].ItemIdOr == 0 &&

					BSSM[i].ColorId == 0 &&
					BSSM[i].ColorIdOr == 0 &&

					BSSM[i].FeatureId == 0 &&
					BSSM[i].FeatureIdOr == 0
				);
				// MetaCategoryId counts for this kind, so a furniture slot defined only by meta
				// category, or by boutique, is kept even without content conditions.
				isBFacilityRequirement[i] = !(
					BFacilityR[i].MetaCategoryId == 0 &&
					BFacilityR[i].Qty == 0 &&
					BFacilityR[i].BoutiqueId == 0 &&
					BFacilityR[i].BoutiqueIdOr == 0 &&

					BFacilityR[i].BrandId == 0 &&
					BFacilityR[i].BrandIdOr == 0 &&

					BFacilityR[i].CollectionId == 0 &&
					BFacilityR[i].CollectionIdOr == 0 &&

					BFacilityR[i].DealId == 0 &&
					BFacilityR[i].DealIdOr == 0 &&

					BFacilityR[i].CategoryId == 0 &&
					BFacilityR[i].CategoryIdOr == 0 &&

					BFacilityR[i].FurnitureId == 0 &&
					BFacilityR[i].FurnitureIdOr == 0 &&

					BFacilityR[i].WallpaperId == 0 &&
					BFacilityR[i].WallpaperIdOr == 0 &&

					BFacilityR[i].FloorTileId == 0 &&
					BFacilityR[i].FloorTileIdOr == 0 &&

					BFacilityR[i].ColorId == 0 &&
					BFacilityR[i].ColorIdOr == 0 &&

					BFacilityR[i].FeatureId == 0 &&
					BFacilityR[i].FeatureIdOr == 0
				);
			}
			
			// count tracks the content rows written for the current slot. isExceptionConditon
			// records whether any of the four slots produced none.
			int count = 0;
			bool isExceptionConditon = false;
			for(int i3 = 0; i3 < 4; i3++) {
				count = 0;

				// The kinds are exclusive per index: fashion wins over stock/staff/mannequin,
				// which wins over furniture. If a row fills columns of two kinds at the same
				// index, only the first is written. An index with no kind still builds cr but
				// never calls Create.
				ContestRequirement cr = new ContestRequirement();
				cr.ContestId = contestId;
				cr.Message = desction[i3];

				if(isFRequirement[i3] == true) {
					cr.RequirementType = "FashionDressStaff";
					cr.Quantity = F[i3].Quantity;
					cr.AllowReuse = F[i3].AllowReuse;
					cr.MetaCategoryId = F[i3].MetaCategoryId;
					cr.MetaCategoryIdOr = F[i3].MetaCategoryIdOr;
					// Create runs before any content row because each content row copies
					// cr.ContestRequirementId to link back to this requirement.
					cr.Create();
					// A condition is written when either alternative is set. For example, BrandId
					// 0 with BrandIdOr 7 gives a "Brand" content with IntValue 0 and IntValueOr 7,
					// and the text helpers drop the zero side.
					if(F[i3].BrandId > 0 || F[i3].BrandIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Brand";
						crc.IntValue = F[i3].BrandId;
						crc.IntValueOr = F[i3].BrandIdOr;
						crc.Create();
						count++;
					}
					if(F[i3].CollectionId > 0 || F[i3].CollectionIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Collection";
						crc.IntValue = F[i3].CollectionId;
						crc.IntValueOr = F[i3].CollectionIdOr;
						crc.Create();
						count++;
					}
					if(F[i3].DealId > 0 || F[i3].DealIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Deal";
						crc.IntValue = F[i3].DealId;
						crc.IntValueOr = F[i3].DealIdOr;
						crc.Create();
						count++;
					}
					if(F[i3].CategoryId > 0 || F[i3].CategoryIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Type";
						crc.IntValue = F[i3].CategoryId;
						crc.IntValueOr = F[i3].CategoryIdOr;
						crc.Create();
						count++;
					}
					// The award-item content row carries no ids: its presence alone is the
					// condition, and it still counts toward count.
					if(F[i3].IsAwardItem == true) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "AwardItem";
						crc.Create();
						count++;
					}
					if(F[i3].ItemId > 0 || F[i3].ItemIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "SpecificItem";
						crc.IntValue = F[i3].ItemId;
						crc.IntValueOr = F[i3].ItemIdOr;
						crc.Create();
						count++;

						// Quantities other than 1 and -1 are logged as errors, but the requirement
						// and its content rows are kept.
						if(cr.Quantity != 1 && cr.Quantity != -1) {
							Debug.LogError(contestId + "|" + cr.Message + ": Have specific item but Quantity != 1");

						}
					}
					if(F[i3].ColorId > 0 || F[i3].ColorIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Color";
						crc.IntValue = F[i3].ColorId;
						crc.IntValueOr = F[i3].ColorIdOr;
						crc.Create();
						count++;
					}
					if(F[i3].FeatureId > 0 || F[i3].FeatureIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						// The label is spelled in lowercase here and in both other kinds, and both
						// text helpers match that exact spelling.
						crc.Label = "feature";
						crc.IntValue = F[i3].FeatureId;
						crc.IntValueOr = F[i3].FeatureIdOr;
						crc.Create();
						count++;
					}
				} else if(isBSSMRequirement[i3] == true) {
					// Type decides both RequirementType and the stored quantities. Stock puts
					// StockQuantity into Quantity. Staff and Mannequin keep Quantity and put
					// StaffQuantity or MannequinQuantity into DressupQuantity. An unmatched Type
					// is only logged: RequirementType is not assigned here, and the row is still
					// created below.
					switch(BSSM[i3].Type) {
						case "Stock":
							cr.RequirementType = "BoutiqueStockItem";
							cr.Quantity = BSSM[i3].StockQuantity;
							break;
						case "Staff":
							cr.RequirementType = "BoutiqueDressStaff";
							cr.Quantity = BSSM[i3].Quantity;
							cr.DressupQuantity = BSSM[i3].StaffQuantity;
							if(cr.Quantity == 0 || cr.DressupQuantity == 0)
								Debug.LogError(string.Format("Contest id : {2} Staff Quantity/DressupQuantity is zero: Quantity: {0}, DressupQuantity: {1}", cr.Quantity, cr.DressupQuantity, cr.ContestId));
							break;
						case "Mannequin":
							cr.RequirementType = "BoutiqueMannequin";
							cr.Quantity = BSSM[i3].Quantity;
							cr.DressupQuantity = BSSM[i3].MannequinQuantity;
							if(cr.Quantity == 0 || cr.DressupQuantity == 0)
								Debug.LogError(string.Format("Contest id : {2} Mannequin Quantity/DressupQuantity is zero: Quantity: {0}, DressupQuantity: {1}", cr.Quantity, cr.DressupQuantity, cr.ContestId));
							break;
						default:
							Debug.LogError("Contest id" + cr.ContestId+" : Invalid BSSM Requirement");
							break;
					}
					// These fields are copied for every boutique type after the switch, so a Stock
					// requirement can also carry a MannequinId if that column was filled.
					cr.NeedUnique = BSSM[i3].NeedUnique;
					cr.MetaCategoryId = BSSM[i3].MetaCategoryId;
					cr.MetaCategoryIdOr = BSSM[i3].MetaCategoryIdOr;
					cr.MannequinId = BSSM[i3].MannequinId;
					// Boutique kinds do not read an allow-reuse column and always store AllowReuse
					// as true.
					cr.AllowReuse = true;
					cr.Create();
					if(BSSM[i3].BrandId > 0 || BSSM[i3].BrandIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Brand";
						crc.IntValue = BSSM[i3].BrandId;
						crc.IntValueOr = BSSM[i3].BrandIdOr;
						crc.Create();
						count++;
					}
					if(BSSM[i3].CollectionId > 0 || BSSM[i3].CollectionIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Collection";
						crc.IntValue = BSSM[i3].CollectionId;
						crc.IntValueOr = BSSM[i3].CollectionIdOr;
						crc.Create();
						count++;
					}
					if(BSSM[i3].DealId > 0 || BSSM[i3].DealIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Deal";
						crc.IntValue = BSSM[i3].DealId;
						crc.IntValueOr = BSSM[i3].DealIdOr;
						crc.Create();
						count++;
					}
					if(BSSM[i3].CategoryId > 0 || BSSM[i3].CategoryIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Type";
						crc.IntValue = BSSM[i3].CategoryId;
						crc.IntValueOr = BSSM[i3].CategoryIdOr;
						crc.Create();
						count++;
					}
					if(BSSM[i3].IsAwardItem == true) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "AwardItem";
						crc.Create();
						count++;
					}
					if(BSSM[i3].ItemId > 0 || BSSM[i3].ItemIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "SpecificItem";
						crc.IntValue = BSSM[i3].ItemId;
						crc.IntValueOr = BSSM[i3].ItemIdOr;
						crc.Create();
						count++;

						// For Stock the item check is skipped, so stocking several units of one
						// specific item is accepted without a log entry.
						if(cr.Quantity != 1 && BSSM[i3].Type != "Stock") {
							Debug.LogError(contestId + "|" + cr.Message + ": Have specific item but Quantity != 1");

						}
					}
					if(BSSM[i3].ColorId > 0 || BSSM[i3].ColorIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Color";
						crc.IntValue = BSSM[i3].ColorId;
						crc.IntValueOr = BSSM[i3].ColorIdOr;
						crc.Create();
						count++;
					}
					if(BSSM[i3].FeatureId > 0 || BSSM[i3].FeatureIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "feature";
						crc.IntValue = BSSM[i3].FeatureId;
						crc.IntValueOr = BSSM[i3].FeatureIdOr;
						crc.Create();
						count++;
					}
				} else if(isBFacilityRequirement[i3] == true) {
					// Furniture requirements carry their boutique alternatives on the row itself.
					// Brand, collection, deal, type, item, wallpaper, tile, color and feature go
					// into content rows.
					cr.RequirementType = "BoutiqueFurniture";
					cr.Quantity = BFacilityR[i3].Qty;
					cr.NeedUnique = BFacilityR[i3].NeedUnique;
					cr.MetaCategoryId = BFacilityR[i3].MetaCategoryId;
					cr.BoutiqueId = BFacilityR[i3].BoutiqueId;
					cr.BoutiqueIdOr = BFacilityR[i3].BoutiqueIdOr;
					cr.AllowReuse = true;
					cr.Create();
					if(BFacilityR[i3].BrandId > 0 || BFacilityR[i3].BrandIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Brand";
						crc.IntValue = BFacilityR[i3].BrandId;
						crc.IntValueOr = BFacilityR[i3].BrandIdOr;
						crc.Create();
						count++;
					}
					if(BFacilityR[i3].CollectionId > 0 || BFacilityR[i3].CollectionIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Collection";
						crc.IntValue = BFacilityR[i3].CollectionId;
						crc.IntValueOr = BFacilityR[i3].CollectionIdOr;
						crc.Create();
						count++;
					}
					if(BFacilityR[i3].DealId > 0 || BFacilityR[i3].DealIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Deal";
						crc.IntValue = BFacilityR[i3].DealId;
						crc.IntValueOr = BFacilityR[i3].DealIdOr;
						crc.Create();
						count++;
					}
					if(BFacilityR[i3].CategoryId > 0 || BFacilityR[i3].CategoryIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Type";
						crc.IntValue = BFacilityR[i3].CategoryId;
						crc.IntValueOr = BFacilityR[i3].CategoryIdOr;
						crc.Create();
						count++;
					}
					// The Furniture, FloorTile and Wallpaper labels appear only on this kind, so
					// only _getFurnitureElement needs to resolve them when building text.
					if(BFacilityR[i3].FurnitureId > 0 || BFacilityR[i3].FurnitureIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Furniture";
						crc.IntValue = BFacilityR[i3].FurnitureId;
						crc.IntValueOr = BFacilityR[i3].FurnitureIdOr;
						crc.Create();
						count++;
					}
					if(BFacilityR[i3].FloorTileId > 0 || BFacilityR[i3].FloorTileIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "FloorTile";
						crc.IntValue = BFacilityR[i3].FloorTileId;
						crc.IntValueOr = BFacilityR[i3].FloorTileIdOr;
						crc.Create();
						count++;
					}
					if(BFacilityR[i3].WallpaperId > 0 || BFacilityR[i3].WallpaperIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Wallpaper";
						crc.IntValue = BFacilityR[i3].WallpaperId;
						crc.IntValueOr = BFacilityR[i3].WallpaperIdOr;
						crc.Create();
						count++;
					}
					if(BFacilityR[i3].ColorId > 0 || BFacilityR[i3].ColorIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "Color";
						crc.IntValue = BFacilityR[i3].ColorId;
						crc.IntValueOr = BFacilityR[i3].ColorIdOr;
						crc.Create();
						count++;
					}
					if(BFacilityR[i3].FeatureId > 0 || BFacilityR[i3].FeatureIdOr > 0) {
						var crc = new ContestRequirementContent();
						crc.ContestRequirementId = cr.ContestRequirementId;
						crc.Label = "feature";
						crc.IntValue = BFacilityR[i3].FeatureId;
						crc.IntValueOr = BFacilityR[i3].FeatureIdOr;
						crc.Create();
						count++;
					}
				}
				// Any slot with no content rows sets the flag, including unused slots that never
				// called Create. Every row that leaves a slot empty therefore goes through the
				// check below.
				if(count == 0) {
					isExceptionConditon = true;
				}
			}

			if(isExceptionConditon) {
				// The check reads back from the database, so it covers every requirement stored
				// under this contest id, including rows from earlier imports. A requirement is
				// incomplete when it has neither content rows nor a meta category.
				List<ContestRequirement> requirements = Connection.Table<ContestRequirement>().Where(x => x.ContestId == contestId).ToList();
				bool isException = false;
				string message = string.Empty;
				foreach(ContestRequirement req in requirements) {
					int contentCount = Connection.Table<ContestRequirementContent>().Where(x => x.ContestRequirementId == req.ContestRequirementId).Count();
					if(contentCount == 0 && req.MetaCategoryId == 0 && req.MetaCategoryIdOr == 0) {
						message += req.ContestId + " Incomplete requirements found: " + req.Message + "\n";
						message += string.Format("Quantity: {0}, Dressup Quantity: {1}, BoutiqueId: {2} OR {3}, MetaCategoryId: {4} OR {5}",
							req.Quantity, req.DressupQuantity, req.BoutiqueId, req.BoutiqueIdOr, req.MetaCategoryId, req.MetaCategoryIdOr) + "\n";
						isException = true;
					}
				}
				// The detailed report is assembled when the contest has no stored requirements at
				// all or at least one incomplete one. For each index it visits, it lists the
				// parsed values of every kind flagged there.
				if(requirements.Count == 0 || isException) {

					string report = string.Empty;

					for(int i3 = 0; i3 < 3; i3++) {
						if(isFRequirement[i3] == true) {
							report += "\n\n FashionRequirement " + (i3 + 1);
							report += "\nQuantity: " + F[i3].Quantity;
							report += "\nBrandId: " + F[i3].BrandId;
							report += "\nBrandIdOr: " + F[i3].BrandIdOr;
							report += "\nCollectionId: " + F[i3].CollectionId;
							report += "\nCollectionIdOr: " + F[i3].CollectionIdOr;
							report += "\nDealId: " + F[i3].DealId;
							report += "\nDealIdOr: " + F[i3].DealIdOr;
							report += "\nIsAwardItem: " + F[i3].IsAwardItem;
							report += "\nMetaCategoryId: " + F[i3].MetaCategoryId;
							report += "\nMetaCategoryIdOr: " + F[i3].MetaCategoryIdOr;
							report += "\nCategoryId: " + F[i3].CategoryId;
							report += "\nCategoryIdOr: " + F[i3].CategoryIdOr;
							report += "\nItemId: " + F[i3].ItemId;
							report += "\nItemIdOr: " + F[i3].ItemIdOr;
							report += "\nColorId: " + F[i3].ColorId;
							report += "\nColorIdOr: " + F[i3].ColorIdOr;
							report += "\nFeatureId: " + F[i3].FeatureId;
							report += "\nFeatureIdOr: " + F[i3].FeatureIdOr;

						}
						if(isBSSMRequirement[i3] == true) {
							report += "\n\n BSSMRequirement " + (i3 + 1);
							report += "\nType: " + BSSM[i3].Type;
							report += "\nTypeId: " + BSSM[i3].TypeId;
							report += "\nStaffQuantity: " + BSSM[i3].StaffQuantity;
							report += "\nStockQuantity: " + BSSM[i3].StockQuantity;
							report += "\nMannequinQuantity: " + BSSM[i3].MannequinQuantity;
							report += "\nMannequinId: " + BSSM[i3].MannequinId;
							report += "\nQuantity: " + BSSM[i3].Quantity;
							report += "\nBrandId: " + BSSM[i3].BrandId;
							report += "\nBrandIdOr: " + BSSM[i3].BrandIdOr;
							report += "\nCollectionId: " + BSSM[i3].CollectionId;
							report += "\nCollectionIdOr: " + BSSM[i3].CollectionIdOr;
							report += "\nDealId: " + BSSM[i3].DealId;
							report += "\nDealIdOr: " + BSSM[i3].DealIdOr;
							report += "\nIsAwardItem: " + BSSM[i3].IsAwardItem;
							report += "\nMetaCategoryId: " + BSSM[i3].MetaCategoryId;
							report += "\nMetaCategoryIdOr: " + BSSM[i3].MetaCategoryIdOr;
							report += "\nCategoryId: " + BSSM[i3].CategoryId;
							report += "\nCategoryIdOr: " + BSSM[i3].CategoryIdOr;
							report += "\nItemId: " + BSSM[i3].ItemId;
							report += "\nItemIdOr: " + BSSM[i3].ItemIdOr;
							report += "\nColorId: " + BSSM[i3].ColorId;
							report += "\nColorIdOr: " + BSSM[i3].ColorIdOr;
							report += "\nFeatureId: " + BSSM[i3].FeatureId;
							report += "\nFeatureIdOr: " + BSSM[i3].FeatureIdOr;
						}
						if(isBFacilityRequirement[i3] == true) {
							report += "\n\n BoutiqueRequirement " + (i3 + 1);
							report += "\nMetaCategoryId: " + BFacilityR[i3].MetaCategoryId;
							report += "\nQty: " + BFacilityR[i3].Qty;
							report += "\nBoutiqueId: " + BFacilityR[i3].BoutiqueId;
							report += "\nBoutiqueIdOr: " + BFacilityR[i3].BoutiqueIdOr;
							report += "\nBrandId: " + BFacilityR[i3].BrandId;
							report += "\nBrandIdOr: " + BFacilityR[i3].BrandIdOr;
							report += "\nCollectionId: " + BFacilityR[i3].CollectionId;
							report += "\nCollectionIdOr: " + BFacilityR[i3].CollectionIdOr;
							report += "\nDealId: " + BFacilityR[i3].DealId;
							report += "\nDealIdOr: " + BFacilityR[i3].DealIdOr;
							report += "\nCategoryId: " + BFacilityR[i3].CategoryId;
							report += "\nCategoryIdOr: " + BFacilityR[i3].CategoryIdOr;
							report += "\nFurnitureId: " + BFacilityR[i3].FurnitureId;
							report += "\nFurnitureIdOr: " + BFacilityR[i3].FurnitureIdOr;
							report += "\nWallpaperId: " + BFacilityR[i3].WallpaperId;
							report += "\nWallpaperIdOr: " + BFacilityR[i3].WallpaperIdOr;
							report += "\nFloorTileId: " + BFacilityR[i3].FloorTileId;
							report += "\nFloorTileIdOr: " + BFacilityR[i3].FloorTileIdOr;
							report += "\nColorId: " + BFacilityR[i3].ColorId;
							report += "\nColorIdOr: " + BFacilityR[i3].ColorIdOr;
							report += "\nFeatureId: " + BFacilityR[i3].FeatureId;
							report += "\nFeatureIdOr: " + BFacilityR[i3].FeatureIdOr;
						}
					}
				}
			}

		}

		/// <summary>
		/// Refreshes contests that already exist, using the same CSV and the same "Y" filter, and
		/// leaves their requirements alone. It needs none of the caches that Import builds. A row
		/// whose contest id is not in the Contest table is only logged.
		/// </summary>
		public void Update(SQLiteConnection connection) {

			var csvRecords = csvContext.Read<ContestReqirementRecord>(CsvFilePath, csvFileDescription);
			foreach(var record in csvRecords) {

				if(record.Import != null && record.Import.ToUpper() == "Y") {
					int contestId = ParseInt(record.ContestId);
					Contest contest = connection.Table<Contest>().Where(x => x.ContestId == contestId).FirstOrDefault();
					if(contest != null) {
						// Unix epoch in UTC, the zero point for EndTimestamp.
						DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        DateTime temp = contest.EndTime;
                        // The stored EndTime is formatted as M/d/yyyy H:mm:ss and compared as text
                        // with the CSV cell. A cell written differently, for example with leading
                        // zeros, counts as changed and is re-parsed even when it is the same time.
                        // In this format "/" and ":" stand for the current culture's separators.
                        if ( !temp.ToString("M/d/yyyy H:mm:ss").Equals(record.EndTime) ) {
                            // EndTimestamp is whole seconds since the Unix epoch.
                            // Convert.ToDateTime parses with the current culture and returns a
                            // value of unspecified kind, which ToUniversalTime treats as local
                            // time before Epoch is subtracted. For example, a UTC time exactly one
                            // day after Epoch gives 86400, and the int cast drops fractions of a
                            // second.
                            TimeSpan ts = (System.Convert.ToDateTime(record.EndTime).ToUniversalTime() - Epoch);
                            // EndTime keeps the parsed value as read, not its UTC conversion used
                            // for the timestamp.
                            contest.EndTime = System.Convert.ToDateTime(record.EndTime);
                            contest.EndTimestamp = (int)ts.TotalSeconds;
                        }


                        // Both fields are overwritten for every flagged row that matches a
                        // contest, even when the cell is empty. Save runs whether or not anything
                        // changed.
                        contest.VoteDescription = record.VoteDescription;
                        contest.ImageKeywords = record.ImageKeywords;

                        contest.Save();

                    }
					else {
						Debug.LogError(" contest is null !! " + record.ContestId+"::"+record.Import);
					}

				}

			}

		}

		/// <summary>
		/// Builds one sentence from a stored requirement and its content rows. It writes an opening
		/// phrase chosen by RequirementType, then content texts grouped with general conditions
		/// first, then "Type", then "SpecificItem", and finally meta category names. Content ids
		/// are resolved through the Connection field, so Import must have run first. The connection
		/// argument is used only for the content, mannequin and meta category queries.
		/// </summary>
		public string GenerateRequirementMessage(SQLiteConnection connection, ContestRequirement requirement) {
			var contestReqContents = connection.Table<ContestRequirementContent>().Where(x => x.ContestRequirementId == requirement.ContestRequirementId).ToList();
			string message = string.Empty;

			switch(requirement.RequirementType) { // fashion or facility
				// Example: Quantity 2, a Brand content naming BrandA, a Color content naming Red,
				// and no meta, Type or item give "Dressup yourself with 2 BrandA Red Fashions".
				// The brand and color texts appear in the order the query returns the content
				// rows.
				case "FashionDressStaff":
					// A quantity of -1 is printed as "no"; any other value is printed as its
					// number.
					message += string.Format("Dressup yourself with {0} ", (requirement.Quantity == -1) ? "no" : requirement.Quantity.ToString());
					foreach(ContestRequirementContent contestReqContent in contestReqContents) {
						if(contestReqContent.Label != "SpecificItem" && contestReqContent.Label != "Type") {
							message += _generateConditionTextFashion(contestReqContent);
						}
					}
					foreach (ContestRequirementContent contestReqContent in contestReqContents)
					{
						if (contestReqContent.Label == "Type")
						{
							message += _generateConditionTextFashion(contestReqContent);
						}
					}
					foreach (ContestRequirementContent contestReqContent in contestReqContents)
					{
						if (contestReqContent.Label == "SpecificItem")
						{
							message += _generateConditionTextFashion(contestReqContent);
						}
					}
					break;
				case "BoutiqueDressStaff":
					// DressupQuantity fills the first placeholder, and Quantity (or "no" for -1)
					// fills the second.
					message += string.Format("Dressup {0} staff with {1} ", requirement.DressupQuantity, ((requirement.Quantity == -1) ? "no" : requirement.Quantity.ToString()));

					foreach(ContestRequirementContent contestReqContent in contestReqContents) {
						if(contestReqContent.Label != "SpecificItem" && contestReqContent.Label != "Type") {
							message += _generateConditionTextFashion(contestReqContent);
						}
					}
					foreach (ContestRequirementContent contestReqContent in contestReqContents)
					{
						if (contestReqContent.Label == "Type")
						{
							message += _generateConditionTextFashion(contestReqContent);
						}
					}
					foreach (ContestRequirementContent contestReqContent in contestReqContents)
					{
						if (contestReqContent.Label == "SpecificItem")
						{
							message += _generateConditionTextFashion(contestReqContent);
						}
					}
					break;
				case "BoutiqueMannequin":
					// MannequinId 0 prints the generic word "mannequin". Otherwise the Furniture
					// name is fetched, and First throws if that id is missing. This case prints
					// "no" for Quantity 0 rather than for -1.
					string mannequin = (requirement.MannequinId == 0) ? "mannequin" : connection.Table<Furniture>().Where(x => x.FurnitureId == requirement.MannequinId).First().DisplayName;
					message += string.Format("Dressup {0} {1} with {2} ", requirement.DressupQuantity, mannequin, (requirement.Quantity == 0) ? "no" : requirement.Quantity.ToString());
					foreach(ContestRequirementContent contestReqContent in contestReqContents) {
						if(contestReqContent.Label != "SpecificItem" && contestReqContent.Label != "Type") {
							message += _generateConditionTextFashion(contestReqContent);
						}
					}
					foreach (ContestRequirementContent contestReqContent in contestReqContents)
					{
						if (contestReqContent.Label == "Type")
						{
							message += _generateConditionTextFashion(contestReqContent);
						}
					}
					foreach (ContestRequirementContent contestReqContent in contestReqContents)
					{
						if (contestReqContent.Label == "SpecificItem")
						{
							message += _generateConditionTextFashion(contestReqContent);
						}
					}
					break;
				case "BoutiqueStockItem":
					// Stock requirements open with "Stock" and use the fashion text helper, so
					// Brand and Type resolve from Brand and Category.
					message += string.Format("Stock {0} ", (requirement.Quantity == -1) ? "no" : requirement.Quantity.ToString());
					foreach(ContestRequirementContent contestReqContent in contestReqContents) {
						if(contestReqContent.Label != "SpecificItem" && contestReqContent.Label != "Type") {
							message += _generateConditionTextFashion(contestReqContent);
						}
					}
					foreach (ContestRequirementContent contestReqContent in contestReqContents)
					{
						if (contestReqContent.Label == "Type")
						{
							message += _generateConditionTextFashion(contestReqContent);
						}
					}
					foreach (ContestRequirementContent contestReqContent in contestReqContents)
					{
						if (contestReqContent.Label == "SpecificItem")
						{
							message += _generateConditionTextFashion(contestReqContent);
						}
					}
					break;
				case "BoutiqueFurniture":
					// Furniture requirements share the "Stock" opening but use
					// _generateConditionTextFurniture, so Brand resolves through Manufacturer and
					// Type through FurnitureType.
					message += string.Format("Stock {0} ", (requirement.Quantity == -1) ? "no" : requirement.Quantity.ToString());
					foreach(ContestRequirementContent contestReqContent in contestReqContents) {
						if(contestReqContent.Label != "SpecificItem" && contestReqContent.Label != "Type") {
							message += _generateConditionTextFurniture(contestReqContent);
						}
					}
					foreach (ContestRequirementContent contestReqContent in contestReqContents)
					{
						if (contestReqContent.Label == "Type")
						{
							message += _generateConditionTextFurniture(contestReqContent);
						}
					}
					foreach (ContestRequirementContent contestReqContent in contestReqContents)
					{
						if (contestReqContent.Label == "SpecificItem")
						{
							message += _generateConditionTextFurniture(contestReqContent);
						}
					}
					break;
				default:
					break;
			}

			{   // some BFacilityRequirement specify MetaCategory (Instead of Brand Type Collection)
				// For every type but BoutiqueFurniture, meta names end the sentence, joined with
				// "or" when both are set. With no meta, no Type and no SpecificItem, "Fashion" is
				// added instead, with an "s" when Quantity is above 1. A meta id with no matching
				// row makes First throw.
				string meta1 = null;
				string meta2 = null;
				if(requirement.MetaCategoryId > 0) {
					meta1 = connection.Table<MetaCategory>().Where(x => x.MetaCategoryId == requirement.MetaCategoryId).First().DisplayName;
				}
				if(requirement.MetaCategoryIdOr > 0) {
					meta2 = connection.Table<MetaCategory>().Where(x => x.MetaCategoryId == requirement.MetaCategoryIdOr).First().DisplayName;
				}
				if(requirement.RequirementType != "BoutiqueFurniture") {
					if(meta1 != null && meta2 == null) {
						message += meta1;
					} else if( meta1 == null && meta2 != null) {
						message += meta2;
					} else if ( meta1 != null && meta2 != null) {
                        message += meta1 + " or " + meta2;
                    } else if ( contestReqContents.Where(x => x.Label == "Type").Count() == 0 ) {
                        if ( contestReqContents.Where(x => x.Label == "SpecificItem").Count() == 0 ) {
                            message += "Fashion";
                            if ( requirement.Quantity > 1 ) {
                                message += "s";
                            }
                        }
                    }
				}
			}
            // Furniture requirements name their meta categories only when no Type or SpecificItem
            // content already narrows them, so the sentence is not left with two descriptions of
            // the same piece.
            if (requirement.RequirementType == "BoutiqueFurniture") {
                if (contestReqContents.Where(x => x.Label == "Type").Count() == 0) {
                    if (contestReqContents.Where(x => x.Label == "SpecificItem").Count() == 0) {
                        string meta1 = null;
                        string meta2 = null;
                        if (requirement.MetaCategoryId > 0) {
                            meta1 = connection.Table<MetaCategory>().Where(x => x.MetaCategoryId == requirement.MetaCategoryId).First().DisplayName;
                        }
                        if (requirement.MetaCategoryIdOr > 0) {
                            meta2 = connection.Table<MetaCategory>().Where(x => x.MetaCategoryId == requirement.MetaCategoryIdOr).First().DisplayName;
                        }
                        if (meta1 != null && meta2 == null) {
                            message += meta1;
                        } else if (meta1 == null && meta2 != null) {
                            message += meta2;
                        } else if (meta1 != null && meta2 != null) {
                            message += meta1 +" or "+ meta2;
                        }
                    }
                }
            }

			return message;
		}



		/// <summary>
		/// Maps one content label and id to display text. Value 0 means the alternative is unused
		/// and returns null, so the caller drops it. Most labels use First and throw when the id no
		/// longer exists. SpecificItem tries Product and then YouCustomization, where the latter's
		/// name wins if both hold the id and null results if neither does. Unknown labels return
		/// null.
		/// </summary>
		private string _getFashionElement(string label, int value) {
			string result = null;
			if(value == 0)
				return null;
			switch(label) {
				case "Brand":
					result = Connection.Table<Brand>().Where(x => x.BrandId == value).First().DisplayName;
					break;
				case "Collection":
					result = Connection.Table<MysterySet>().Where(x => x.MysterySetId == value).First().DisplayName;
					break;
				case "Deal":
					result = Connection.Table<SpecialDeal>().Where(x => x.SpecialDealId == value).First().DealName;
					break;
				case "SpecificItem":
					
					Product p = Connection.Table<Product>().Where(x => x.ItemId == value).FirstOrDefault();
					if (p != null)
					{
						result = p.Name;
					}

					YouCustomization yc = Connection.Table<YouCustomization>().Where(x => x.ItemId == value).FirstOrDefault();
					if (yc != null)
					{
						result = yc.Name;
					}
					break;
                case "Furniture":
					result = Connection.Table<Furniture>().Where(x => x.FurnitureId == value).First().DisplayName;
					break;
                case "FloorTile":
					result = Connection.Table<FloorTile>().Where(x => x.FloorTileId == value).First().DisplayName;
					break;
                case "Wallpaper":
					result = Connection.Table<Wallpaper>().Where(x => x.WallpaperId == value).First().DisplayName;
					break;
				case "Type":
					result = Connection.Table<Category>().Where(x => x.CategoryId == value).First().DisplayName;
					break;
				case "Color":
					result = Connection.Table<ColorTag>().Where(x => x.ColorTagId == value).First().DisplayName;
					break;
				case "feature":
					result = Connection.Table<FeatureTag>().Where(x => x.FeatureTagId == value).First().DisplayName;
					break;
				case "AwardItem":
					result = "award item ";
					break;

			}
			return result;
		}

		/// <summary>
		/// Joins the two alternatives of one condition. "Red" and null give "Red ", "Red" and
		/// "Blue" give "Red or Blue ", and two nulls give an empty string, so unused conditions
		/// leave no gap. The trailing space separates this piece from the next part of the
		/// sentence.
		/// </summary>
		private string _generateConditionTextFashion(ContestRequirementContent condition) {
			string message = string.Empty;
			string left = _getFashionElement(condition.Label, condition.IntValue);
			string right = _getFashionElement(condition.Label, condition.IntValueOr);
			if(left != null && right == null) {
				message = left + " ";
			} else if(left == null && right != null) {
				message = right + " ";
			} else if (left != null && right != null) {
				message = left + " or " + right + " ";
			}
			return message;
		}

		/// <summary>
		/// Furniture counterpart of _getFashionElement. Brand ids are read as Manufacturer ids and
		/// Type as FurnitureType, matching how furniture slots were imported. SpecificItem reads
		/// Product only and throws if the id is absent. Value 0 again returns null.
		/// </summary>
		private string _getFurnitureElement(string label, int value) {
			string result = null;
			if(value == 0)
				return null;
			switch(label) {
				case "Brand":
					result = Connection.Table<Manufacturer>().Where(x => x.ManufacturerId == value).First().DisplayName;
					break;
				case "Collection":
					result = Connection.Table<MysterySet>().Where(x => x.MysterySetId == value).First().DisplayName;
					break;
				case "Deal":
					result = Connection.Table<SpecialDeal>().Where(x => x.SpecialDealId == value).First().DealName;
					break;
				case "SpecificItem":
					result = Connection.Table<Product>().Where(x => x.ItemId == value).First().Name;
					break;
				case "Furniture":
					result = Connection.Table<Furniture>().Where(x => x.FurnitureId == value).First().DisplayName;
					break;
				case "FloorTile":
					result = Connection.Table<FloorTile>().Where(x => x.FloorTileId == value).First().DisplayName;
					break;
				case "Wallpaper":
					result = Connection.Table<Wallpaper>().Where(x => x.WallpaperId == value).First().DisplayName;
					break;
				case "Type":
					result = Connection.Table<FurnitureType>().Where(x => x.FurnitureTypeId == value).First().DisplayName;
					break;
				case "Color":
					result = Connection.Table<ColorTag>().Where(x => x.ColorTagId == value).First().DisplayName;
					break;
				case "feature":
					result = Connection.Table<FeatureTag>().Where(x => x.FeatureTagId == value).First().DisplayName;
					break;
				case "AwardItem":
					result = "WHAT THE FUCK ERROR";
					break;

			}
			return result;
		}

		/// <summary>
		/// Same joining rules as _generateConditionTextFashion, applied to names from the furniture
		/// lookups: one side gives "X ", both sides give "X or Y ", and neither side gives an empty
		/// string.
		/// </summary>
		private string _generateConditionTextFurniture(ContestRequirementContent condition) {
			string message = string.Empty;
			string left = _getFurnitureElement(condition.Label, condition.IntValue);
			string right = _getFurnitureElement(condition.Label, condition.IntValueOr);
			if(left != null && right == null) {
				message = left + " ";
			} else if(left == null && right != null) {
				message = right + " ";
			} else if(left != null && right != null) {
				message += message = left + " or " + right + " ";
			}
			
			return message;
		}
	}
}
