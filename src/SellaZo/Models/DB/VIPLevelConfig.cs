/*
 * Maps one row of vip_level_config per VIP level, keyed by VipLevel. Each row holds the points
 * required, a display name, per-level perk values held as doubles, integer extras such as extra
 * keys and gacha picks, an unlock flag and asset bundle details. A data loader fills each field by
 * calling the IDataSetter method for its type with the property name. SetInt, SetDouble, SetBool
 * and SetString each handle their own subset, and every other setter ignores its input. ImagePath
 * and BGPath build image paths from the level number.
 */
using System;
using SQLite;
using System.Collections.Generic;
using EvdaFen.Data;

namespace SellaZo.Models.DB
{
	[Table("vip_level_config")]
	public class VIPLevelConfig : IDataAccessObject, IDataSetter
	{
		#region SQLite
		/// <summary>
		/// Primary key, so each VIP level appears at most once in the table.
		/// </summary>
		[PrimaryKey, Column("vip_level")]
		public int VipLevel { get; set; }
		[Column("require_points")]
		public int RequirePoints { get; set; }
		[Column("display_name")]
		public string DisplayName { get; set; }
		[Column("faster_order_time")]
		public double FasterOrderTime { get; set; }
		[Column("iap_currency_bought")]
		public double IAPCurrencyBought { get; set; }
		[Column("cleanup_bonus")]
		public double CleanupBonus { get; set; }
		[Column("design_price")]
		public double DesignPrice { get; set; }
		[Column("rack_table_capacity_prices")]
		public double RackTableCapacityPrices { get; set; }
        [Column("look_item_prices")]
        public double LookItemPrices { get; set; }
        [Column("sold_bonus")]
        public double SoldBonus { get; set; }
        [Column("quest_reward_xp")]
        public double QuestReward_XP { get; set; }
        [Column("tile_wall_prices")]
        public double TileWallPrices { get; set; }
        [Column("furniture_prices")]
        public double FurniturePrices { get; set; }
        [Column("user_extra_max_keys")]
        public int UserExtraMaxKeys { get; set; }

        [Column("unlocked")]
        public bool Unlocked { get; set; }

        /// <summary>
        /// Bundle name and level are stored as loaded; this class does not use them itself.
        /// </summary>
        [Column("bundle_name")]
        public string BundleName { get; set; }

        [Column("bundle_level")]
        public int BundleLevel { get; set; }

        [Column("vip_level_config_id")]
        public int VipLevelConfigId { get; set; }

        [Column("gacha_pick")]
        public int ExtraGachaPick { get; set; }

        [Column("faster_assist")]
        public double FasterAssist { get; set; }
        
        [Column("more_assist")]
        public double MoreAssist { get; set; }
		#endregion

		/// <summary>
		/// Built from VipLevel only: level 3 gives Vip/3.jpg, which BGPath below prefixes to
		/// Images/2x/Vip/3.jpg.
		/// </summary>
		public string ImagePath { get { return string.Format("Vip/{0}.jpg", VipLevel); } }
		public string BGPath { get { return string.Format("Images/2x/{0}", ImagePath); } }

		/// <summary>
		/// Cases use property names, not the snake_case column names, so a loader passing
		/// require_points would be ignored. Only six int properties are handled here; an unknown
		/// name falls through to default and changes nothing.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			switch (columnName)
			{
			    	case "VipLevel":
                    VipLevel = value;
                    break;
			    	case "RequirePoints":
                    RequirePoints = value;
                    break;
                    case "VipLevelConfigId":
                    VipLevelConfigId = value;
                    break;
                    case "BundleLevel":
                    BundleLevel = value;
                    break;
			    	case "UserExtraMaxKeys":
                    UserExtraMaxKeys = value;
                    break;
                    case "ExtraGachaPick":
                    ExtraGachaPick = value;
                    break;
				default:
					break;
			}
		}
		
		public virtual void SetFloat(string columnName, float value)
		{
		}
		
		/// <summary>
		/// Handles the twelve double-valued properties. A name for an int column such as VipLevel
		/// matches nothing here and is dropped, so each value must arrive through the setter for
		/// its own type.
		/// </summary>
		public virtual void SetDouble(string columnName, double value)
		{
		    switch (columnName)
			{
			    	case "FasterOrderTime":
                    FasterOrderTime = value;
                    break;
			    	case "IAPCurrencyBought":
                    IAPCurrencyBought = value;
                    break;
			    	case "CleanupBonus":
                    CleanupBonus = value;
                    break;
			    	case "DesignPrice":
                    DesignPrice = value;
                    break;
			    	case "RackTableCapacityPrices":
                    RackTableCapacityPrices = value;
                    break;
                	case "LookItemPrices":
                    LookItemPrices = value;
                    break;
			    	case "SoldBonus":
                    SoldBonus = value;
                    break;
			    	case "QuestReward_XP":
                    QuestReward_XP = value;
                    break;
			    	case "TileWallPrices":
                    TileWallPrices = value;
                    break;
			    	case "FurniturePrices":
                    FurniturePrices = value;
                    break;
			    	case "FasterAssist":
                    FasterAssist = value;
                    break;
                    case "MoreAssist":
                    MoreAssist = value;
                    break;
				default:
					break;
			}
		}

		static Dictionary<string, int> __dict;
		
		/// <summary>
		/// Unlocked is the only bool column, so this is its only route in.
		/// </summary>
		public virtual void SetBool(string columnName, bool value)
		{
			switch (columnName)
			{
				case "Unlocked":
					Unlocked = value;
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// Sets the string properties by name; unmatched names leave the object unchanged.
		/// </summary>
		public virtual void SetString(string columnName, string value)
		{
			switch (columnName)
			{
			    	case "DealId":
                    DisplayName = value;
                    break;
                    case "BundleName":
                    BundleName = value;
                    break;
			    	case "DisplayName":
                    DisplayName = value;
                    break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// No property in this class is a DateTime, and none is a float or an integer type other
		/// than int. So this setter and the ones after it accept and discard their values.
		/// </summary>
		public virtual void SetDateTime(string columnName, DateTime value)
		{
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
	}
}
