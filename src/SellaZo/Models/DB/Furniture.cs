/*
 * Maps five SQLite tables (furniture, furniture colours, per-level furniture limits, furniture
 * types and key/value config) to row classes, and adds small helpers derived from the row data.
 * Each class fills itself through typed setters: a setter gets a property name and a value,
 * matches the name, and assigns the matching property; names it doesn't know and value types it
 * has no column for are ignored. Furniture reaches its FurnitureColor rows through a list that is
 * not a column and must be filled from outside, and its colour and tag properties read from the
 * default colour in that list. The numeric ids in FurnitureType.TypeIds decide Furniture's cleanup
 * rule and its display sell categories. Icon paths and asset bundle names are built from name
 * columns by string formatting.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvdaFen.Data;
using TypeIds = SellaZo.Models.DB.FurnitureType.TypeIds;


namespace SellaZo.Models.DB
{
	/// <summary>
	/// One catalog furniture row. The column names come from the Column attributes, but the setters
	/// below match C# property names such as "CoinCost", not column names such as "coin_cost".
	/// </summary>
	[SQLite.Table("furniture")]
	public class Furniture : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter, IAssetTag
	{
		/// <summary>
		/// sqlite-net builds rows through a parameterless constructor, so this constructor must
		/// stay even if others are added.
		/// </summary>
		public Furniture () {}
		/// <summary>
		/// Shared by every Furniture instance. It stays null until the first SetInt call with a
		/// non-null name, and from then on maps each int property name to its case number in the
		/// switch below.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string, int> _propertyNames = null;
		/// <summary>
		/// Sets an int property by name. The name is looked up in the dictionary, and the index it
		/// returns picks the switch case. Example: SetInt("CoinCost", 150) finds index 6 and sets
		/// CoinCost to 150, while SetInt("coin_cost", 150) finds nothing and changes nothing. A
		/// null name returns before the dictionary is built.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null)
			{
				if (Furniture._propertyNames == null)
				{
					// The capacity of 20 equals the number of entries added. A new int column
					// needs both an entry here and a switch case with the same index, otherwise
					// its value is silently dropped.
					Furniture._propertyNames = new System.Collections.Generic.Dictionary<string, int>(20);
					Furniture._propertyNames.Add("FurnitureId", 0);
					Furniture._propertyNames.Add("QuestEventId", 1);
					Furniture._propertyNames.Add("ManufacturerId", 2);
					Furniture._propertyNames.Add("CollectionId", 3);
					Furniture._propertyNames.Add("DealId", 4);
					Furniture._propertyNames.Add("FurnitureTypeId", 5);
					Furniture._propertyNames.Add("CoinCost", 6);
					Furniture._propertyNames.Add("GemCost", 7);
					Furniture._propertyNames.Add("XpGain", 8);
					Furniture._propertyNames.Add("CleanUpCoinGain", 9);
					Furniture._propertyNames.Add("CleanUpXpGain", 10);
					Furniture._propertyNames.Add("CleanUpTime", 11);
					Furniture._propertyNames.Add("UnlockLevel", 12);
					Furniture._propertyNames.Add("UnlockQuestId", 13);
					Furniture._propertyNames.Add("SizeX", 14);
					Furniture._propertyNames.Add("SizeZ", 15);
					Furniture._propertyNames.Add("BoutiqueId", 16);
					Furniture._propertyNames.Add("MaxQty", 17);
					Furniture._propertyNames.Add("MaxQtyGemUnlockCost", 18);
					Furniture._propertyNames.Add("OccupiedLayer", 19);
				}
				int propertyIndex;
				// A name that isn't in the dictionary falls through without an error, so a
				// misspelled name simply leaves the property at its default of 0.
				if (Furniture._propertyNames.TryGetValue(columnName, out propertyIndex))
				{
					switch (propertyIndex)
					{
					case 0:
						this.FurnitureId = value;
						break;
					case 1:
						this.QuestEventId = value;
						break;
					case 2:
						this.ManufacturerId = value;
						break;
					case 3:
						this.CollectionId = value;
						break;
					case 4:
						this.DealId = value;
						break;
					case 5:
						this.FurnitureTypeId = value;
						break;
					case 6:
						this.CoinCost = value;
						break;
					case 7:
						this.GemCost = value;
						break;
					case 8:
						this.XpGain = value;
						break;
					case 9:
						this.CleanUpCoinGain = value;
						break;
					case 10:
						this.CleanUpXpGain = value;
						break;
					case 11:
						this.CleanUpTime = value;
						break;
					case 12:
						this.UnlockLevel = value;
						break;
					case 13:
						this.UnlockQuestId = value;
						break;
					case 14:
						this.SizeX = value;
						break;
					case 15:
						this.SizeZ = value;
						break;
					case 16:
						this.BoutiqueId = value;
						break;
					case 17:
						this.MaxQty = value;
						break;
					case 18:
						this.MaxQtyGemUnlockCost = value;
						break;
					case 19:
						this.OccupiedLayer = value;
						break;
					}
				}
			}
		}
		/// <summary>
		/// PriceEscalateFactor is the only float property, so it is the only name this setter
		/// accepts.
		/// </summary>
		public virtual void SetFloat(string columnName, float value)
		{
			if (columnName != null && columnName == "PriceEscalateFactor")
			{
				this.PriceEscalateFactor = value;
			}
		}
		/// <summary>
		/// No double properties exist on this row. A double passed here, even one named
		/// PriceEscalateFactor, is discarded.
		/// </summary>
		public virtual void SetDouble(string columnName, double value)
		{
		}
		/// <summary>
		/// The nested negated checks amount to a match on five names: HasPodium, CanAttachToPodium,
		/// HasWall, CanAttachToWall and IsHidden. At most one branch assigns, and any other name
		/// does nothing.
		/// </summary>
		public virtual void SetBool(string columnName, bool value)
		{
			if (columnName != null)
			{
				if (!(columnName == "HasPodium"))
				{
					if (!(columnName == "CanAttachToPodium"))
					{
						if (!(columnName == "HasWall"))
						{
							if (!(columnName == "CanAttachToWall"))
							{
								if (columnName == "IsHidden")
								{
									this.IsHidden = value;
								}
							}
							else
							{
								this.CanAttachToWall = value;
							}
						}
						else
						{
							this.HasWall = value;
						}
					}
					else
					{
						this.CanAttachToPodium = value;
					}
				}
				else
				{
					this.HasPodium = value;
				}
			}
		}
		/// <summary>
		/// Matches six string property names in the same nested style as SetBool.
		/// StreamingBundleFilename set here feeds the two StreamingBundle properties below.
		/// </summary>
		public virtual void SetString(string columnName, string value)
		{
			if (columnName != null)
			{
				if (!(columnName == "FurnitureName"))
				{
					if (!(columnName == "DisplayName"))
					{
						if (!(columnName == "FurnitureType"))
						{
							if (!(columnName == "BundleName"))
							{
								if (!(columnName == "ResourcePath"))
								{
									if (columnName == "StreamingBundleFilename")
									{
										this.StreamingBundleFilename = value;
									}
								}
								else
								{
									this.ResourcePath = value;
								}
							}
							else
							{
								this.BundleName = value;
							}
						}
						else
						{
							this.FurnitureType = value;
						}
					}
					else
					{
						this.DisplayName = value;
					}
				}
				else
				{
					this.FurnitureName = value;
				}
			}
		}
		/// <summary>
		/// This and the following setters are empty because the row has no properties of these
		/// types. They exist only to complete the setter interface.
		/// </summary>
		public virtual void SetDateTime(string columnName, System.DateTime value)
		{
		}
		public virtual void SetByte(string columnName, byte value)
		{
		}
		public virtual void SetSByte(string columnName, sbyte value)
		{
		}
		public virtual void SetInt16(string columnName, short value)
		{
		}
		public virtual void SetUInt16(string columnName, ushort value)
		{
		}
		public virtual void SetUInt32(string columnName, uint value)
		{
		}
		public virtual void SetLong(string columnName, long value)
		{
		}
		public virtual void SetDecimal(string columnName, decimal value)
		{
		}
		public virtual void SetByteArray(string columnName, byte[] value)
		{
		}
		/// <summary>
		/// The primary key is not auto-increment, so furniture ids come from the data itself.
		/// FurnitureColor rows and FurnitureLevelLimit rows refer to this id.
		/// </summary>
		[SQLite.PrimaryKey, SQLite.Column("furniture_id")]
		public int FurnitureId { get; set; }
		[SQLite.Column("furniture_name")]
		public string FurnitureName { get; set; }
		[SQLite.Column("display_name")]
		public string DisplayName { get; set; }

		/// <summary>
		/// In sqlite-net, Indexed columns get a SQLite index when the table is created. This speeds
		/// up lookups by manufacturer, and likewise by the other indexed ids below.
		/// </summary>
		[SQLite.Indexed, SQLite.Column("manufacturer_id")]
		public int ManufacturerId { get; set; }

		[SQLite.Indexed, SQLite.Column("collection_id")]
		public int CollectionId { get; set; }

		[SQLite.Indexed, SQLite.Column("deal_id")]
		public int DealId { get; set; }

		/// <summary>
		/// This numeric type id is the value compared with FurnitureType.TypeIds by CanCleanUp and
		/// GetDisplaySellCategoryIds. The FurnitureType string next to it is stored separately and
		/// neither of those members reads it.
		/// </summary>
		[SQLite.Indexed, SQLite.Column("furniture_type_id")]
		public int FurnitureTypeId { get; set; }

		[SQLite.Indexed, SQLite.Column("furniture_type")]
		public string FurnitureType { get; set; }

		[SQLite.Indexed, SQLite.Column("occupied_layer")]
		public int OccupiedLayer { get; set; }

		[SQLite.Column("has_podium")]
		public bool HasPodium { get; set; }

		[SQLite.Column("can_attach_to_podium")]
		public bool CanAttachToPodium { get; set; }

		[SQLite.Column("has_wall")]
		public bool HasWall { get; set; }

		[SQLite.Column("can_attach_to_wall")]
		public bool CanAttachToWall { get; set; }

		[SQLite.Column("coin_cost")]
		public int CoinCost { get; set; }

		[SQLite.Column("gem_cost")]
		public int GemCost { get; set; }

		[SQLite.Column("xp_gain")]
		public int XpGain { get; set; }

		[SQLite.Column("clean_up_coin_gain")]
		public int CleanUpCoinGain { get; set; }

		[SQLite.Column("clean_up_xp_gain")]
		public int CleanUpXpGain { get; set; }

		[SQLite.Column("clean_up_time")]
		public int CleanUpTime { get; set; }

		[SQLite.Column("unlock_level")]
		public int UnlockLevel { get; set; }

		[SQLite.Indexed, SQLite.Column("unlock_quest_id")]
		public int UnlockQuestId { get; set; }

		[SQLite.Column("size_x")]
		public int SizeX { get; set; }

		[SQLite.Column("size_z")]
		public int SizeZ { get; set; }

		[SQLite.Column("bundle_name")]
		public string BundleName { get; set; }

		[SQLite.Column("resource_path")]
		public string ResourcePath { get; set; }

		/// <summary>
		/// This name is a base name with no extension; the StreamingBundleIos and
		/// StreamingBundleGgl properties append their own suffixes to it.
		/// </summary>
		[SQLite.Column("streaming_bundle_filename")]
		public string StreamingBundleFilename { get; set; }

		/// <summary>
		/// Built from FurnitureName, not from any column. Example: "sofa_01" gives
		/// "Furniture/icon/sofa_01.png", and a null name formats as empty, giving
		/// "Furniture/icon/.png".
		/// </summary>
		public string Thumbnail
		{
			get
			{
				return string.Format("Furniture/icon/{0}.png", this.FurnitureName);
			}
		}

		/// <summary>
		/// Example: a StreamingBundleFilename of "chair_a" gives "chair_a.ios.assetbundle".
		/// </summary>
		public string StreamingBundleIos
		{
			get
			{
				return string.Format("{0}.ios.assetbundle", this.StreamingBundleFilename);
			}
		}

		/// <summary>
		/// Same pattern as StreamingBundleIos with a different suffix. Example: "chair_a" gives
		/// "chair_a.ggl.assetbundle".
		/// </summary>
		public string StreamingBundleGgl
		{
			get
			{
				return string.Format("{0}.ggl.assetbundle", this.StreamingBundleFilename);
			}
		}

		[SQLite.Indexed, SQLite.Column("boutique_id")]
		public int BoutiqueId { get; set; }

		[SQLite.Column("max_qty")]
		public int MaxQty { get; set; }

		[SQLite.Column("price_escalate_factor")]
		public float PriceEscalateFactor { get; set; }

		[SQLite.Column("max_qty_gem_unlock_cost")]
		public int MaxQtyGemUnlockCost { get; set; }

		[SQLite.Column("is_hidden")]
		public bool IsHidden { get; set; }

		[SQLite.Column("quest_event_id")]
		public int QuestEventId { get; set; }
		/// <summary>
		/// Ignore keeps this list out of the table, so a row read from the database arrives without
		/// colours. It must be assigned before GetNowColor or any of the tag properties below is
		/// read.
		/// </summary>
		[SQLite.Ignore]
		public List<FurnitureColor> FurnitureColorList { get; set; }


		/// <summary>
		/// Adds a prefix to Thumbnail. Example: "sofa_01" gives
		/// "Images/2x/Furniture/icon/sofa_01.png".
		/// </summary>
		public string GetThumbnail()
		{
			return string.Format("Images/2x/{0}", Thumbnail);
		}

		public bool CanCleanUp {
			// Cleanup is allowed for every type except register (id 6). A row whose type id is 6
			// returns false here.
			get { return FurnitureTypeId != (int)TypeIds.register; }
		}

		// furnitureColorId = 0 means get the default color
		public FurnitureColor GetNowColor(int furnitureColorId = 0) {
			// The result stays null when no colour in the list matches either rule below.
			FurnitureColor nowFurnitureColor = null;
			// The id lookup only runs for a positive id; 0 and negative ids skip straight to the
			// default.
			if (furnitureColorId > 0) {
				nowFurnitureColor = FurnitureColorList
					.FirstOrDefault(x => x.FurnitureColorId == furnitureColorId);
			}

			// This fallback also runs when a positive id has no match, so an unknown colour id
			// quietly yields the default colour instead of null. The default is the first entry in
			// list order whose FurnitureId equals this row's id, so changing the list order can
			// change the default.
			if (nowFurnitureColor == null) {
				nowFurnitureColor = FurnitureColorList
					.FirstOrDefault(x => x.FurnitureId == FurnitureId);
			}

			return nowFurnitureColor;
		}


		/// <summary>
		/// These properties supply fixed values for a catalog item: it is never an award or used
		/// item, it has no contest id, and it has no parent type.
		/// </summary>
		public int BrandId { get {return ManufacturerId;} }
		public int TypeId { get {return FurnitureTypeId; } }
		public int SpecificId { get {return FurnitureId; } }
		public bool IsAwardItem { get { return false;}}
		public bool IsUsedItem { get { return false;} }
		public int LastSubmitedContestId { get { return 0; }}
		public int ParentTypeId { get { return 0; }}

		/// <summary>
		/// This and the nine tag properties below read from the default colour (GetNowColor with no
		/// id) and return 0 when no colour matches. They never see a colour chosen by id.
		/// </summary>
		public int MetaCategoryId {
			get { return GetNowColor() != null ? GetNowColor().MetaCategoryId : 0;}
		}
		public int ColorTagId1 {
			get { return GetNowColor() != null ? GetNowColor().ColorTagId1 : 0;}
		}
		public int ColorTagId2 {
			get { return GetNowColor() != null ? GetNowColor().ColorTagId2 : 0;}
		}
		public int ColorTagId3 {
			get { return GetNowColor() != null ? GetNowColor().ColorTagId3 : 0;}
		}
		public int FeatureTagId1 {
			get { return GetNowColor() != null ? GetNowColor().FeatureTagId1 : 0;}
		}
		public int FeatureTagId2 {
			get { return GetNowColor() != null ? GetNowColor().FeatureTagId2 : 0;}
		}
		public int FeatureTagId3 {
			get { return GetNowColor() != null ? GetNowColor().FeatureTagId3 : 0;}
		}
		public int FeatureTagId4 {
			get { return GetNowColor() != null ? GetNowColor().FeatureTagId4 : 0;}
		}
		public int FeatureTagId5 {
			get { return GetNowColor() != null ? GetNowColor().FeatureTagId5 : 0;}
		}
		public int FeatureTagId6 {
			get { return GetNowColor() != null ? GetNowColor().FeatureTagId6 : 0;}
		}

		/// <summary>
		/// Returns a new list on each call, so callers may change it freely. Example: a type id of
		/// 25 (display_bracelet) gives [72, 73], and display_lipstick gives 66, 67, 65, 68 in that
		/// order. Types that aren't listed, including plain display (16) and all non-display types,
		/// give an empty list.
		/// </summary>
		public List<int> GetDisplaySellCategoryIds() {
			var categoryIds = new List<int>();
			switch (FurnitureTypeId) {
			case (int) TypeIds.display_magazine:
				categoryIds.Add(70);
				break;
			case (int) TypeIds.display_necklace:
				categoryIds.Add(25);
				break;
			case (int) TypeIds.display_anklet:
				categoryIds.Add(34);
				break;
			case (int) TypeIds.display_belt:
				categoryIds.Add(50);
				break;
			case (int) TypeIds.display_bracelet:
				categoryIds.Add(72);
				categoryIds.Add(73);
				break;
			case (int) TypeIds.display_earring:
				categoryIds.Add(21);
				break;
			case (int) TypeIds.display_glasses:
				categoryIds.Add(22);
				break;
			case (int) TypeIds.display_gloves:
				categoryIds.Add(30);
				break;
			case (int) TypeIds.display_ring:
				categoryIds.Add(26);
				break;
			case (int) TypeIds.display_scarves:
				categoryIds.Add(33);
				break;
			case (int) TypeIds.display_shoes:
				categoryIds.Add(5);
				break;
			case (int) TypeIds.display_hosieries:
				categoryIds.Add(29);
				break;
			case (int) TypeIds.display_brapanties:
				categoryIds.Add(31);
				categoryIds.Add(32);
				break;
			case (int) TypeIds.display_care:
				categoryIds.Add(51);
				categoryIds.Add(52);
				categoryIds.Add(54);
				categoryIds.Add(55);
				categoryIds.Add(56);
				break;
			case (int) TypeIds.display_combo:
				categoryIds.Add(57);
				break;
			case (int) TypeIds.display_eyeshadow:
				categoryIds.Add(58);
				break;
			case (int) TypeIds.display_face:
				categoryIds.Add(60);
				break;
			case (int) TypeIds.display_liner:
				categoryIds.Add(61);
				categoryIds.Add(62);
				categoryIds.Add(63);
				categoryIds.Add(64);
				break;
			case (int) TypeIds.display_lipstick:
				categoryIds.Add(66);
				categoryIds.Add(67);
				categoryIds.Add(65);
				categoryIds.Add(68);
				break;
			case (int) TypeIds.display_nail:
				categoryIds.Add(69);
				break;
			}
			return categoryIds;
		}
	
	}
}

namespace SellaZo.Models.DB
{
	/// <summary>
	/// One colour variant of a furniture item. It links to Furniture through FurnitureId, and
	/// Furniture.GetNowColor uses both ids.
	/// </summary>
	[SQLite.Table("furniture_color")]
	public class FurnitureColor : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter
	{
		public FurnitureColor () {}
		/// <summary>
		/// A static map separate from Furniture's, filled on the first SetInt call with a non-null
		/// name. It maps the 12 int property names to switch cases.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string, int> _propertyNames = null;
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null)
			{
				if (FurnitureColor._propertyNames == null)
				{
					// The capacity of 12 equals the number of entries added. A new int column
					// needs both an entry here and a matching switch case.
					FurnitureColor._propertyNames = new System.Collections.Generic.Dictionary<string, int>(12);
					FurnitureColor._propertyNames.Add("FurnitureColorId", 0);
					FurnitureColor._propertyNames.Add("FurnitureId", 1);
					FurnitureColor._propertyNames.Add("ColorTagId1", 2);
					FurnitureColor._propertyNames.Add("ColorTagId2", 3);
					FurnitureColor._propertyNames.Add("ColorTagId3", 4);
					FurnitureColor._propertyNames.Add("FeatureTagId1", 5);
					FurnitureColor._propertyNames.Add("FeatureTagId2", 6);
					FurnitureColor._propertyNames.Add("FeatureTagId3", 7);
					FurnitureColor._propertyNames.Add("FeatureTagId4", 8);
					FurnitureColor._propertyNames.Add("FeatureTagId5", 9);
					FurnitureColor._propertyNames.Add("FeatureTagId6", 10);
					FurnitureColor._propertyNames.Add("MetaCategoryId", 11);
				}
				int propertyIndex;
				if (FurnitureColor._propertyNames.TryGetValue(columnName, out propertyIndex))
				{
					switch (propertyIndex)
					{
					case 0:
						this.FurnitureColorId = value;
						break;
					case 1:
						this.FurnitureId = value;
						break;
					case 2:
						this.ColorTagId1 = value;
						break;
					case 3:
						this.ColorTagId2 = value;
						break;
					case 4:
						this.ColorTagId3 = value;
						break;
					case 5:
						this.FeatureTagId1 = value;
						break;
					case 6:
						this.FeatureTagId2 = value;
						break;
					case 7:
						this.FeatureTagId3 = value;
						break;
					case 8:
						this.FeatureTagId4 = value;
						break;
					case 9:
						this.FeatureTagId5 = value;
						break;
					case 10:
						this.FeatureTagId6 = value;
						break;
					case 11:
						this.MetaCategoryId = value;
						break;
					}
				}
			}
		}
		/// <summary>
		/// Sets one of the three colour channels by name. Setting a channel after Color has been
		/// read does not change the cached Color value.
		/// </summary>
		public virtual void SetFloat(string columnName, float value)
		{
			if (columnName != null)
			{
				if (!(columnName == "Red"))
				{
					if (!(columnName == "Green"))
					{
						if (columnName == "Blue")
						{
							this.Blue = value;
						}
					}
					else
					{
						this.Green = value;
					}
				}
				else
				{
					this.Red = value;
				}
			}
		}
		public virtual void SetDouble(string columnName, double value)
		{
		}
		public virtual void SetBool(string columnName, bool value)
		{
		}
		/// <summary>
		/// Only ColorName and ColorMaterialName are accepted; any other name is ignored.
		/// </summary>
		public virtual void SetString(string columnName, string value)
		{
			if (columnName != null)
			{
				if (!(columnName == "ColorName"))
				{
					if (columnName == "ColorMaterialName")
					{
						this.ColorMaterialName = value;
					}
				}
				else
				{
					this.ColorName = value;
				}
			}
		}
		public virtual void SetDateTime(string columnName, System.DateTime value)
		{
		}
		public virtual void SetByte(string columnName, byte value)
		{
		}
		public virtual void SetSByte(string columnName, sbyte value)
		{
		}
		public virtual void SetInt16(string columnName, short value)
		{
		}
		public virtual void SetUInt16(string columnName, ushort value)
		{
		}
		public virtual void SetUInt32(string columnName, uint value)
		{
		}
		public virtual void SetLong(string columnName, long value)
		{
		}
		public virtual void SetDecimal(string columnName, decimal value)
		{
		}
		public virtual void SetByteArray(string columnName, byte[] value)
		{
		}
		/// <summary>
		/// Unlike Furniture's id, this key is auto-increment, so SQLite assigns it when a row is
		/// inserted without one.
		/// </summary>
		[SQLite.PrimaryKey]
		[SQLite.AutoIncrement]
		[SQLite.Column("furniture_color_id")]
		public int FurnitureColorId { get; set; }
		[SQLite.Indexed]
		[SQLite.Column("furniture_id")]
		public int FurnitureId { get; set; }
		[SQLite.Column("color_name")]
		public string ColorName { get; set; }
		[SQLite.Column("color_material_name")]
		public string ColorMaterialName { get; set; }
		[SQLite.Column("red")]
		public float Red { get; set; }
		[SQLite.Column("green")]
		public float Green { get; set; }
		[SQLite.Column("blue")]
		public float Blue { get; set; }
		[SQLite.Column("color_tag_id_1")]
		public int ColorTagId1 { get; set; }
		[SQLite.Column("color_tag_id_2")]
		public int ColorTagId2 { get; set; }
		[SQLite.Column("color_tag_id_3")]
		public int ColorTagId3 { get; set; }
		[SQLite.Column("feature_tag_id_1")]
		public int FeatureTagId1 { get; set; }
		[SQLite.Column("feature_tag_id_2")]
		public int FeatureTagId2 { get; set; }
		[SQLite.Column("feature_tag_id_3")]
		public int FeatureTagId3 { get; set; }
		[SQLite.Column("feature_tag_id_4")]
		public int FeatureTagId4 { get; set; }
		[SQLite.Column("feature_tag_id_5")]
		public int FeatureTagId5 { get; set; }
		[SQLite.Column("feature_tag_id_6")]
		public int FeatureTagId6 { get; set; }
		[SQLite.Column("meta_category_id")]
		public int MetaCategoryId { get; set; }

		/// <summary>
		/// Stays null until Color is first read, and after that holds the value built from the
		/// channels at that moment.
		/// </summary>
		private Color? _Color;
		/// <summary>
		/// Keeps only the text after the last '/' of the path and then appends "_" and the colour
		/// name. Example: ("Furniture/Models/sofa_01", "red") gives "sofa_01_red". A path with no
		/// '/' gives LastIndexOf -1, so the whole path is kept. The path must not be null.
		/// </summary>
		public static string FurnitureColorMaterialName (string furnitureResourcePath, string colorName) {
			return string.Format("{0}_{1}", furnitureResourcePath.Substring(furnitureResourcePath.LastIndexOf('/') + 1), colorName);
		}

		/// <summary>
		/// Ignore keeps this property out of the table; it is derived from the Red, Green and Blue
		/// columns.
		/// </summary>
		[SQLite.Ignore]
		public Color Color {
			get {
				// Built once, on first read; Unity's three-argument Color constructor sets alpha
				// to 1. Later changes to Red, Green or Blue are not reflected, because the cached
				// value is returned from then on.
				if(!_Color.HasValue)
					_Color = new Color(Red, Green, Blue);
				return _Color.Value;
			}
		}
	}
}

namespace SellaZo.Models.DB
{
	/// <summary>
	/// One row per furniture id and user level, holding a Count. Both lookup columns are indexed.
	/// </summary>
	[SQLite.Table("furniture_level_limit")]
	public class FurnitureLevelLimit : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter
	{
		public FurnitureLevelLimit () {}
		/// <summary>
		/// Matches four names in the nested style: FurnitureLevelLimitId, FurnitureId, UserLevel
		/// and Count. The row has no other column types, so every other setter is empty.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null)
			{
				if (!(columnName == "FurnitureLevelLimitId"))
				{
					if (!(columnName == "FurnitureId"))
					{
						if (!(columnName == "UserLevel"))
						{
							if (columnName == "Count")
							{
								this.Count = value;
							}
						}
						else
						{
							this.UserLevel = value;
						}
					}
					else
					{
						this.FurnitureId = value;
					}
				}
				else
				{
					this.FurnitureLevelLimitId = value;
				}
			}
		}
		public virtual void SetFloat(string columnName, float value)
		{
		}
		public virtual void SetDouble(string columnName, double value)
		{
		}
		public virtual void SetBool(string columnName, bool value)
		{
		}
		public virtual void SetString(string columnName, string value)
		{
		}
		public virtual void SetDateTime(string columnName, System.DateTime value)
		{
		}
		public virtual void SetByte(string columnName, byte value)
		{
		}
		public virtual void SetSByte(string columnName, sbyte value)
		{
		}
		public virtual void SetInt16(string columnName, short value)
		{
		}
		public virtual void SetUInt16(string columnName, ushort value)
		{
		}
		public virtual void SetUInt32(string columnName, uint value)
		{
		}
		public virtual void SetLong(string columnName, long value)
		{
		}
		public virtual void SetDecimal(string columnName, decimal value)
		{
		}
		public virtual void SetByteArray(string columnName, byte[] value)
		{
		}
		/// <summary>
		/// The primary key is not auto-increment, so these ids come from the data.
		/// </summary>
		[SQLite.PrimaryKey, SQLite.Column("furniture_level_limit_id")]
		public int FurnitureLevelLimitId { get; set; }
		[SQLite.Indexed, SQLite.Column("furniture_id")]
		public int FurnitureId { get; set; }
		[SQLite.Indexed, SQLite.Column("user_level")]
		public int UserLevel { get; set; }
		[SQLite.Column("count")]
		public int Count { get; set; }
	}
}

namespace SellaZo.Models.DB
{
	/// <summary>
	/// One furniture category row. The class also holds the type-name string constants and the
	/// TypeIds enum that Furniture compares its FurnitureTypeId against.
	/// </summary>
	[SQLite.Table("furniture_type")]
	public class FurnitureType : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter
	{
		public FurnitureType () {}

		/// <summary>
		/// These are plain string constants. They are not tied to the TypeIds enum, and their
		/// spelling doesn't always match the enum member names (for example "display_lip_mascara"
		/// here and display_lipstick in the enum), so enum names can't be turned into these strings
		/// by calling ToString.
		/// </summary>
		public const string Rack = "rack";
		public const string Table = "table";
		public const string FittingRoom = "fitting_room";
		public const string Chair = "chair";
		public const string Mirror = "mirror";
		public const string Register = "register";
		public const string Decoration = "deco";
		public const string Rug = "rug";
		public const string FloorTile = "floor_tile";
		public const string Wallpaper = "wallpaper";
		public const string Mannequin = "mannequin";
		public const string Picture = "picture_frame";
		public const string WallPicture = "wall_picture";
		public const string Trophy = "trophy";
		public const string Podium = "podium";
		public const string Display = "display";
		public const string DisplayLipstickMascara = "display_lip_mascara";
		public const string DisplayLiners = "display_liners";
		public const string DisplayFace = "display_face";
		public const string DisplayEyeshadows = "display_eyeshadows";
		public const string DisplayCare = "display_care";
		public const string DisplayNail = "display_nail";
		public const string DisplayCombo = "display_combo";
		public const string DisplayNeck = "display_neck";
		public const string DisplayWatchBracelet = "display_watch_bracelet";
		public const string DisplayRings = "display_rings";
		public const string DisplayGlasses = "display_glasses";
		public const string DisplayEarrings = "display_earrings";
		public const string DisplayAnkle = "display_ankle";
		public const string DisplayGloves = "display_gloves";
		public const string DisplayScarves = "display_scarves";
		public const string DisplayShoes = "display_shoes";
		public const string DisplayHosiery = "display_hosiery";
		public const string DisplayBelt = "display_belt";
		public const string DisplayBrasPanties = "display_bras_panties";
		public const string Divider = "divider";
		public const string WallStickers = "wallstickers";
		public const string Vanity = "vanity";
		public const string Magazines = "magazines";

		/// <summary>
		/// This constant sits apart from the category names above; the enum has a matching
		/// expand_boutique member with value -1.
		/// </summary>
		public const string ExpandBoutique = "expand_boutique";


		/// <summary>
		/// Matches six int property names through the nested checks. An unknown name leaves every
		/// property unchanged.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null)
			{
				if (!(columnName == "FurnitureTypeId"))
				{
					if (!(columnName == "Order"))
					{
						if (!(columnName == "ParentFurnitureTypeId"))
						{
							if (!(columnName == "MetaCategoryId"))
							{
								if (!(columnName == "UITabGroup"))
								{
									if (columnName == "MinUnlockLevel")
									{
										this.MinUnlockLevel = value;
									}
								}
								else
								{
									this.UITabGroup = value;
								}
							}
							else
							{
								this.MetaCategoryId = value;
							}
						}
						else
						{
							this.ParentFurnitureTypeId = value;
						}
					}
					else
					{
						this.Order = value;
					}
				}
				else
				{
					this.FurnitureTypeId = value;
				}
			}
		}
		public virtual void SetFloat(string columnName, float value)
		{
		}
		public virtual void SetDouble(string columnName, double value)
		{
		}
		/// <summary>
		/// IsStockable is the only bool property, so it is the only name this setter accepts.
		/// </summary>
		public virtual void SetBool(string columnName, bool value)
		{
			if (columnName != null && columnName == "IsStockable")
			{
				this.IsStockable = value;
			}
		}
		/// <summary>
		/// Accepts Name, DisplayName and StockSound. Name set here is the text that the three image
		/// path properties below build on.
		/// </summary>
		public virtual void SetString(string columnName, string value)
		{
			if (columnName != null)
			{
				if (!(columnName == "Name"))
				{
					if (!(columnName == "DisplayName"))
					{
						if (columnName == "StockSound")
						{
							this.StockSound = value;
						}
					}
					else
					{
						this.DisplayName = value;
					}
				}
				else
				{
					this.Name = value;
				}
			}
		}
		public virtual void SetDateTime(string columnName, System.DateTime value)
		{
		}
		public virtual void SetByte(string columnName, byte value)
		{
		}
		public virtual void SetSByte(string columnName, sbyte value)
		{
		}
		public virtual void SetInt16(string columnName, short value)
		{
		}
		public virtual void SetUInt16(string columnName, ushort value)
		{
		}
		public virtual void SetUInt32(string columnName, uint value)
		{
		}
		public virtual void SetLong(string columnName, long value)
		{
		}
		public virtual void SetDecimal(string columnName, decimal value)
		{
		}
		public virtual void SetByteArray(string columnName, byte[] value)
		{
		}
		/// <summary>
		/// Values in this column are meant to match the TypeIds numbers, because Furniture compares
		/// its type id against casts of that enum.
		/// </summary>
		[SQLite.PrimaryKey, SQLite.Column("furniture_type_id")]
		public int FurnitureTypeId { get; set; }
		[SQLite.Column("name")]
		public string Name { get; set; }
		[SQLite.Column("display_name")]
		public string DisplayName { get; set; }
		[SQLite.Column("order")]
		public int Order { get; set; }
		/// <summary>
		/// Indexed so that child types can be found by their parent id.
		/// </summary>
		[SQLite.Indexed, SQLite.Column("parent_furniture_type_id")]
		public int ParentFurnitureTypeId { get; set; }
		[SQLite.Column("meta_category_id")]
		public int MetaCategoryId { get; set; }
		[SQLite.Column("ui_tab_group")]
		public int UITabGroup { get; set; }
		[SQLite.Column("is_stockable")]
		public bool IsStockable { get; set; }
		[SQLite.Column("stock_sound")]
		public string StockSound { get; set; }
		[SQLite.Column("min_unlock_level")]
		public int MinUnlockLevel { get; set; }

		/// <summary>
		/// Example: Name "rack" gives "Category/furniture_type_rack.png".
		/// </summary>
		public string ImagePath {
			get{ return string.Format("Category/furniture_type_{0}.png", Name); }
		}

		/// <summary>
		/// Example: Name "rack" gives "furniture_type_rack.png", with no folder prefix.
		/// </summary>
		public string SpriteName {
			get{ return string.Format("furniture_type_{0}.png", Name); }
		}

		/// <summary>
		/// Example: Name "rack" gives "Images/2x/Category/furniture_type_rack.png".
		/// </summary>
		public string FurnitureImagePath {
			get{ return string.Format("Images/2x/Category/furniture_type_{0}.png", Name); }
		}

		/// <summary>
		/// A fixed result, "furniture_type_expand", with no ".png" extension, unlike the three
		/// instance paths above.
		/// </summary>
		public static string ExpandImagePath {
			get{ return string.Format("furniture_type_{0}", "expand"); }
		}

		/// <summary>
		/// Furniture imports this enum under the alias TypeIds. Renumbering a member changes which
		/// rows CanCleanUp and GetDisplaySellCategoryIds treat as that type, because both compare
		/// against the raw int value.
		/// </summary>
		public enum TypeIds
		{
			/// <summary>
			/// The only negative value; the ids in the enum run from -1 to 44 with no gaps.
			/// </summary>
			expand_boutique = -1,
			all_furniture = 0,
			rack = 1,
			table = 2,
			fitting_room = 3,
			chair = 4,
			mirror = 5,
			register = 6,
			deco = 7,
			rug = 8,
			floor_tile = 9,
			wallpaper = 10,
			mannequin = 11,
			picture_frame = 12,
			wall_picture = 13,
			trophy = 14,
			podium = 15,
			display = 16,
			display_lipstick = 17,
			display_liner = 18,
			display_face = 19,
			display_eyeshadow = 20,
			display_care = 21,
			display_nail = 22,
			display_combo = 23,
			display_necklace = 24,
			display_bracelet = 25,
			display_ring = 26,
			display_glasses = 27,
			display_earring = 28,
			display_anklet = 29,
			display_gloves = 30,
			display_scarves = 31,
			display_shoes = 32,
			display_hosieries = 33,
			display_belt = 34,
			display_brapanties = 35,
			divider = 36,
			wallstickers = 37,
			vanity = 38,
			display_magazine = 39,
			model_show = 40,
			champagne_stand = 41,
			Road = 42,
			RectGame = 43,
			Guestbook = 44,
		}
	}
}

namespace SellaZo.Models.DB
{
	/// <summary>
	/// Generic string key/value settings. Each value is kept as text, and any conversion to other
	/// types happens outside this class.
	/// </summary>
	[SQLite.Table("general_config")]
	public class GeneralConfig : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter
	{
		public GeneralConfig () {}
		/// <summary>
		/// GeneralConfigId is the only int property, so it is the only name this setter accepts.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null && columnName == "GeneralConfigId")
			{
				this.GeneralConfigId = value;
			}
		}
		public virtual void SetFloat(string columnName, float value)
		{
		}
		public virtual void SetDouble(string columnName, double value)
		{
		}
		public virtual void SetBool(string columnName, bool value)
		{
		}
		/// <summary>
		/// Key and Value are both strings, so a setting of any type arrives here and is stored as
		/// text.
		/// </summary>
		public virtual void SetString(string columnName, string value)
		{
			if (columnName != null)
			{
				if (!(columnName == "Key"))
				{
					if (columnName == "Value")
					{
						this.Value = value;
					}
				}
				else
				{
					this.Key = value;
				}
			}
		}
		public virtual void SetDateTime(string columnName, System.DateTime value)
		{
		}
		public virtual void SetByte(string columnName, byte value)
		{
		}
		public virtual void SetSByte(string columnName, sbyte value)
		{
		}
		public virtual void SetInt16(string columnName, short value)
		{
		}
		public virtual void SetUInt16(string columnName, ushort value)
		{
		}
		public virtual void SetUInt32(string columnName, uint value)
		{
		}
		public virtual void SetLong(string columnName, long value)
		{
		}
		public virtual void SetDecimal(string columnName, decimal value)
		{
		}
		public virtual void SetByteArray(string columnName, byte[] value)
		{
		}
		/// <summary>
		/// The primary key is auto-increment, so SQLite assigns it when a row is inserted without
		/// one. Nothing in this class makes Key unique, so more than one row can share a key.
		/// </summary>
		[SQLite.PrimaryKey]
		[SQLite.AutoIncrement]
		[SQLite.Column("general_config_id")]
		public int GeneralConfigId { get; set; }
		[SQLite.Column("key")]
		public string Key { get; set; }
		[SQLite.Column("value")]
		public string Value { get; set; }
	}
}
