/*
 * Maps one row of the wallpaper table and derives the thumbnail path and per-platform bundle file
 * names from it. A row holds identity and names, collection, deal, coin and gem costs, unlock
 * level and quest, boutique, hidden flag, color and feature tags, and asset bundle details. As an
 * IAssetTag it reports fixed brand, type and meta-category numbers shared by every wallpaper, with
 * WallpaperId as its specific id. A loader fills it through IDataSetter by property name. SetInt
 * goes through a static name-to-index table built on first use, SetBool and SetString switch on
 * names directly, and the remaining setters ignore their input.
 */
using EvdaFen.Data;
using SQLite;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SellaZo.Models.DB
{
	[Table("wallpaper")]
	public class Wallpaper : IDataAccessObject, IDataSetter, IAssetTag
	{
		#region SQLite table fields
		[PrimaryKey, Column("wallpaper_id")]
		public int WallpaperId { get; set; }
		[Column("wallpaper_name")]
		public string WallpaperName { get; set; }
		[Column("display_name")]
		public string DisplayName { get; set; }
		[Column("collection_id")]
		public int CollectionId { get; set; }
		[Column("deal_id")]
		public int DealId { get; set; }
		[Column("coin_cost")]
		public int CoinCost { get; set; }
		[Column("gem_cost")]
        public int GemCost { get; set; }
        [Column("unlock_level")]
		public int UnlockLevel { get; set; }
        /// <summary>
        /// Indexed so lookups of wallpapers by unlock quest use a SQLite index.
        /// </summary>
        [Indexed]
        [Column("unlock_quest_id")]
		public int UnlockQuestId { get; set; }		
		[Column("bundle_name")]
		public string BundleName { get; set; }
		[Column("resource_path")]
		public string ResourcePath { get; set; }
		[Column("streaming_bundle_filename")]
		public string StreamingBundleFilename { get; set; }
		#endregion
		
		/// <summary>
		/// The path follows the id alone: wallpaper 12 gives Wallpaper/icon/12.png, and
		/// WallpaperThumbnail prefixes it with Images/2x/.
		/// </summary>
		public string Thumbnail { get { return string.Format("Wallpaper/icon/{0}.png", WallpaperId); } }
		
		/// <summary>
		/// Shared by every Wallpaper instance. It maps the 18 int property names to case numbers
		/// for SetInt, is created on the first SetInt call and is then reused.
		/// </summary>
		static Dictionary<string, int> __dict;

		/// <summary>
		/// Appends the platform suffix to StreamingBundleFilename: base name walls gives
		/// walls.ios.assetbundle here and walls.ggl.assetbundle below. A null filename yields just
		/// the suffix.
		/// </summary>
		public string StreamingBundleIos { get { return string.Format("{0}.ios.assetbundle", StreamingBundleFilename); } }

		public string StreamingBundleGgl { get { return string.Format("{0}.ggl.assetbundle", StreamingBundleFilename); } }

        /// <summary>
        /// BoutiqueId and the tag columns below are still mapped columns even though they sit
        /// outside the table-fields region.
        /// </summary>
        [Indexed]
        [Column("boutique_id")]
        public int BoutiqueId { get; set; }

        [Column("is_hidden")]
        public bool IsHidden { get; set; }

        [Column("color_tag_id_1")]
        public int ColorTagId1 { get; set; }

        [Column("color_tag_id_2")]
        public int ColorTagId2 { get; set; }

        [Column("color_tag_id_3")]
        public int ColorTagId3 { get; set; }

        [Column("feature_tag_id_1")]
        public int FeatureTagId1 { get; set; }

        [Column("feature_tag_id_2")]
        public int FeatureTagId2 { get; set; }

        [Column("feature_tag_id_3")]
        public int FeatureTagId3 { get; set; }

        [Column("feature_tag_id_4")]
        public int FeatureTagId4 { get; set; }

        [Column("feature_tag_id_5")]
        public int FeatureTagId5 { get; set; }

        [Column("feature_tag_id_6")]
        public int FeatureTagId6 { get; set; }

        [Column("quest_event_id")]
        public int QuestEventId { get; set; }

        public string WallpaperThumbnail { get { return string.Format("Images/2x/{0}", Thumbnail); } }

		/// <summary>
		/// Constant for all wallpapers. TypeId and MetaCategoryId are also the same for every row,
		/// so only SpecificId tells wallpapers apart under IAssetTag.
		/// </summary>
		public int BrandId {
			get { return 6; }
		}

		public int TypeId {
			get { return 10; }
		}


		public int SpecificId {
			get { return WallpaperId; }
		}

		public int MetaCategoryId {
			get {return 4; }
		}

		/// <summary>
		/// Wallpapers are never award or used items and carry no contest or parent type, so these
		/// members return fixed false or zero.
		/// </summary>
		public bool IsAwardItem {
			get {
				return false;
			}
		}

		public bool IsUsedItem {
			get {
				return false;
			}
		}

		public int LastSubmitedContestId {
			get {
				return 0;
			}
		}

        public int ParentTypeId
        {
            get{
                return 0;
            }
        }

        #region IDataSetter members
        public virtual void SetInt(string columnName, int value)
        {
        	// The table is filled once and then read by every later call. Its capacity of 18
        	// matches the number of entries, and each index must stay in step with the case below
        	// that uses it.
        	if (__dict == null)
        		{
        			__dict = new Dictionary<string, int>(18);
        			__dict.Add("WallpaperId",0);
        			__dict.Add("QuestEventId",1);
        			__dict.Add("CollectionId",2);
        			__dict.Add("DealId",3);
        			__dict.Add("CoinCost",4);
        			__dict.Add("GemCost",5);
        			__dict.Add("UnlockLevel",6);
        			__dict.Add("UnlockQuestId",7);
        			__dict.Add("BoutiqueId",8);
        			__dict.Add("ColorTagId1",9);
        			__dict.Add("ColorTagId2",10);
        			__dict.Add("ColorTagId3",11);
        			__dict.Add("FeatureTagId1",12);
        			__dict.Add("FeatureTagId2",13);
        			__dict.Add("FeatureTagId3",14);
        			__dict.Add("FeatureTagId4",15);
        			__dict.Add("FeatureTagId5",16);
        			__dict.Add("FeatureTagId6",17);
        	}
        	int index;
        	// A name not in the table, such as IsHidden or a column name like wallpaper_id, skips
        	// the switch and leaves the object unchanged.
        	if (__dict.TryGetValue(columnName, out index))
        		{
        		// Example: SetInt("CoinCost", 500) looks up index 4 and sets CoinCost to 500.
        		switch (index)
        			{
        				case 0:
							WallpaperId = value;
							break;
        				case 1:
							QuestEventId = value;
							break;
        				case 2:
							CollectionId = value;
							break;
        				case 3:
							DealId = value;
							break;
        				case 4:
							CoinCost = value;
							break;
        				case 5:
							GemCost = value;
							break;
        				case 6:
							UnlockLevel = value;
							break;
        				case 7:
							UnlockQuestId = value;
							break;
        				case 8:
							BoutiqueId = value;
							break;
        				case 9:
							ColorTagId1 = value;
							break;
        				case 10:
							ColorTagId2 = value;
							break;
        				case 11:
							ColorTagId3 = value;
							break;
        				case 12:
							FeatureTagId1 = value;
							break;
        				case 13:
							FeatureTagId2 = value;
							break;
        				case 14:
							FeatureTagId3 = value;
							break;
        				case 15:
							FeatureTagId4 = value;
							break;
        				case 16:
							FeatureTagId5 = value;
							break;
        				case 17:
							FeatureTagId6 = value;
							break;
        				default:
                            break;
        			}
        		}
            }
        
        public virtual void SetFloat(string columnName, float value)
        {
            switch (columnName)
            {
                default:
                    break;
            }
        }
        
        public virtual void SetDouble(string columnName, double value)
        {
            switch (columnName)
            {
                default:
                    break;
            }
        }
        
        /// <summary>
        /// IsHidden is the only bool property, so it is handled here rather than through the int
        /// table.
        /// </summary>
        public virtual void SetBool(string columnName, bool value)
        {
        	switch (columnName)
        	{
        		case "IsHidden":
					IsHidden = value;
					break;
        		default:
					break;
        	}
        }
        
        /// <summary>
        /// Covers the five string columns by name; unmatched names are dropped.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
            	case "WallpaperName":
					WallpaperName = value;
					break;
            	case "DisplayName":
					DisplayName = value;
					break;
				case "BundleName":
					BundleName = value;
					break;
				case "ResourcePath":
					ResourcePath = value;
					break;
				case "StreamingBundleFilename":
					StreamingBundleFilename = value;
					break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// The wallpaper has no columns of this type or of the remaining types, so these setters
        /// ignore every call.
        /// </summary>
        public virtual void SetDateTime(string columnName, System.DateTime value)
        {
            switch (columnName)
            {
                default:
                    break;
            }
        }
        
        public virtual void SetByte(string columnName, byte value)
        {
            switch (columnName)
            {
                default:
                    break;
            }
        }
        
        public virtual void SetSByte(string columnName, sbyte value)
        {
            switch (columnName)
            {
                default:
                    break;
            }
        }
        
        public virtual void SetInt16(string columnName, short value)
        {
            switch (columnName)
            {
                default:
                    break;
            }
        }
        
        public virtual void SetUInt16(string columnName, ushort value)
        {
            switch (columnName)
            {
                default:
                    break;
            }
        }
        
        public virtual void SetUInt32(string columnName, uint value)
        {
            switch (columnName)
            {
                default:
                    break;
            }
        }
        
        public virtual void SetLong(string columnName, long value)
        {
            switch (columnName)
            {
                default:
                    break;
            }
        }
        
        public virtual void SetDecimal(string columnName, decimal value)
        {
            switch (columnName)
            {
                default:
                    break;
            }
        }

        public virtual void SetByteArray(string columnName, byte[] value)
        {
            switch (columnName)
            {
                default:
                    break;
            }
        }
        #endregion
	}
}
