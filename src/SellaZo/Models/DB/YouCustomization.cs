/*
 * Maps one row of you_customization and presents it as a dressup object and an unlockable element.
 * A row holds costs, unlock level, minimum VIP level, quest links, a hidden flag, a tattoo label
 * and a daily limited date. Its thumbnail and its color and feature tags come from the Item with
 * the same ItemId, fetched from the user data service on first access and cached. A loader fills
 * it through IDataSetter by property name, with int columns routed through a static name-to-index
 * table.
 */
using EvdaFen.Data;
using SQLite;
using System;
using System.Collections.Generic;

namespace SellaZo.Models.DB
{
	[Table("you_customization")]
	public class YouCustomization : IDataAccessObject, IDataSetter, IDressupObject, IUnlockableElement
	{
		#region SQLite table fields
		[PrimaryKey, Column("you_customization_id")]
		public int YouCustomizationId { get; set; }
		/// <summary>
		/// Indexed so lookups of customizations by item id use a SQLite index.
		/// </summary>
		[Indexed]
		[Column("item_id")]
		public int ItemId { get; set; }
		[Column("min_vip_level")]
		public int MinVipLevel { get; set; }
		[Column("unlock_level")]
		public int UnlockLevel { get; set; }
		[Column("coin_cost")]
		public int CoinCost { get; set; }
		[Column("gem_cost")]
		public int GemCost { get; set; }
		[Column("name")]
		public string Name { get; set; }
		[Column("is_hidden")]
		public bool IsHidden { get; set; }
		[Column("tattoo_ui_label")]
		public string TattooUILabel { get; set; }
		
		[Indexed]
		[Column("unlock_quest_id")]
		public int UnlockQuestId { get; set; }		

		[Column("quest_event_id")]
		public int QuestEventId { get; set; }

		[Column("daily_limited_date")]
		public DateTime DailyLimitedDate { get; set; }
		
		#endregion
		
		/// <summary>
		/// Shared by all instances and built on the first SetInt call; it holds the eight int
		/// property names with the case numbers used below.
		/// </summary>
		static Dictionary<string, int> __dict;
		
		/// <summary>
		/// Filled from the user data service the first time Item is read. A null result is not
		/// cached, so the lookup repeats on the next read.
		/// </summary>
		private Item _Item;
		
		public int GetQuestEventId()
		{
			return QuestEventId;
		}

		public Item Item
		{
			get {
				if(_Item == null)
					_Item = GameController.Instance.UserDataService.GetItem(GetItemId());
				return _Item;
			}
		}
		
		#region IDressupObject members
		public string GetThumbnail()
		{
			if(Item != null)
				return Item.Thumbnail;
			return null;
		}
		
		public int GetMinVipLevel()
		{
			return (MinVipLevel);
		}
		
		public int GetUnlockLevel()
		{
			return (UnlockLevel);
		}

		public bool IsProduct()
		{
			return false;
		}

		public string GetName()
		{
			return (Name);
		}

		public int GetItemId()
		{
			return (ItemId);
		}
		
		public int GetProductId()
		{
			return (0);
		}
		
		public int GetUnlockQuestId()
		{
			return (UnlockQuestId);
		}
		
		public UnlockTypeEnum UnlockType
		{
			get {
				return UnlockTypeEnum.Item;
			}
		}
		
		public int UnlockId
		{
			get {
				return ItemId;
			}
		}
		
		/// <summary>
		/// Purchase is required when either price is positive: gem 0 and coin 50 gives true, while
		/// both at zero gives false.
		/// </summary>
		public bool RequiresPurchaseInDressup
		{
			get {
				return GemCost > 0 || CoinCost > 0;
			}
		}
		
		/// <summary>
		/// Rows sort by their table id.
		/// </summary>
		public int SortId
		{
			get {
				return YouCustomizationId;
			}
		}
		#endregion
		
		#region IDataSetter members
		public virtual void SetInt(string columnName, int value)
		{
			// Capacity 8 matches the eight entries; a new int column needs both a table entry and
			// a matching case.
			if(__dict == null)
			{
				__dict = new Dictionary<string, int>(8);
				__dict.Add("YouCustomizationId",0);
				__dict.Add("QuestEventId",1);
				__dict.Add("ItemId",2);
				__dict.Add("MinVipLevel",3);
				__dict.Add("UnlockLevel",4);
				__dict.Add("CoinCost",5);
				__dict.Add("GemCost",6);
				__dict.Add("UnlockQuestId",7);
			}
			int idx;
			// Names missing from the table, including column names such as item_id, leave the
			// object unchanged. SetInt("GemCost", 20) finds index 6 and sets GemCost to 20.
			if(__dict.TryGetValue(columnName, out idx))
			{
				switch (idx) {
				case 0:
					YouCustomizationId = value;
					break;
				case 1:
					QuestEventId = value;
					break;
				case 2:
					ItemId = value;
					break;
				case 3:
					MinVipLevel = value;
					break;
				case 4:
					UnlockLevel = value;
					break;
				case 5:
					CoinCost = value;
					break;
				case 6:
					GemCost = value;
					break;
				case 7:
					UnlockQuestId = value;
					break;
				default:
					break;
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
		/// IsHidden arrives here, Name and TattooUILabel through SetString, and DailyLimitedDate
		/// through SetDateTime. There are no float or double columns, so those setters are empty.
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
		
		public virtual void SetString(string columnName, string value)
		{
			switch (columnName)
			{
				case "Name":
					Name = value;
					break;
				case "TattooUILabel":
					TattooUILabel = value;
					break;
				default:
					break;
			}
		}
		
		public virtual void SetDateTime(string columnName, DateTime value)
		{
			switch (columnName)
			{
				case "DailyLimitedDate":
					DailyLimitedDate = value;
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// No column uses this type or the remaining types, so these setters discard every value.
		/// </summary>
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

		/// <summary>
		/// The tag properties read straight through to the cached Item rather than being stored
		/// columns of this table.
		/// </summary>
		public int ColorTagId1
		{
			get {
				return Item.ColorTagId1;
			}
		}
		public int ColorTagId2
		{
			get {
				return Item.ColorTagId2;
			}
		}
		public int ColorTagId3
		{
			get {
				return Item.ColorTagId3;
			}
		}
		public int FeatureTagId1
		{
			get {
				return Item.FeatureTagId1;
			}
		}
		public int FeatureTagId2
		{
			get {
				return Item.FeatureTagId2;
			}
		}
		public int FeatureTagId3
		{
			get {
				return Item.FeatureTagId3;
			}
		}
		public int FeatureTagId4
		{
			get {
				return Item.FeatureTagId4;
			}
		}
		public int FeatureTagId5
		{
			get {
				return Item.FeatureTagId5;
			}
		}
		public int FeatureTagId6
		{
			get {
				return Item.FeatureTagId6;
			}
		}

		/// <summary>
		/// Returns the stored date loaded through SetDateTime.
		/// </summary>
		public DateTime GetDailyLimitedDate()
		{
			return DailyLimitedDate;
		}
		
		/// <summary>
		/// [Ignore] keeps this flag out of the SQLite mapping, so it exists only on the in-memory
		/// object.
		/// </summary>
		[Ignore]
		public bool IsShowingInfo { get; set; }
	}
}
