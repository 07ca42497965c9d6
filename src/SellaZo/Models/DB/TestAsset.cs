using System;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
	/// <summary>
	/// Row of test_asset; exposes a bare item id through the dressup and unlockable interfaces,
	/// with fixed defaults for everything else.
	/// </summary>
	[Table("test_asset")]
	public class TestAsset : IDataAccessObject, IDataSetter, IDressupObject, IUnlockableElement
	{
		#region DB mapped propeties

		[PrimaryKey, AutoIncrement, Column("test_asset_id")]
		public int TestAssetId { get; set; }

		[Indexed, Column("item_id")]
		public int ItemId { get; set; }

		[Column("asset_type")]
		public string AssetType { get; set; }

		/// <summary>
		/// Stored column that also satisfies the IsHidden member of IUnlockableElement.
		/// </summary>
		[Column("is_hidden")]
		public bool IsHidden { get; set; }

		#endregion

		#region IDataAccessObject

		virtual public void SetInt(string columnName, int value)
		{
			// Matching is by property name; other names are ignored.
			switch (columnName) {
				case "TestAssetId" : TestAssetId = value; break;
				case "ItemId" : ItemId = value; break;
			}
		}

		virtual public void SetFloat(string columnName, float value)
		{
		}

		virtual public void SetDouble(string columnName, double value)
		{
		}

		virtual public void SetBool(string columnName, bool value)
		{
			switch (columnName) {
				case "IsHidden" : IsHidden = value; break;
			}
		}

		virtual public void SetString(string columnName, string value)
		{
			switch (columnName) {
				case "AssetType" : AssetType = value; break;
			}
		}

		virtual public void SetDateTime(string columnName, DateTime value)
		{
		}

		virtual public void SetByte(string columnName, byte value)
		{
		}

		virtual public void SetSByte(string columnName, sbyte value)
		{
		}

		virtual public void SetInt16(string columnName, Int16 value)
		{
		}

		virtual public void SetUInt16(string columnName, UInt16 value)
		{
		}

		virtual public void SetUInt32(string columnName, UInt32 value)
		{
		}

		virtual public void SetLong(string columnName, Int64 value)
		{
		}

		virtual public void SetDecimal(string columnName, Decimal value)
		{
		}

		virtual public void SetByteArray(string columnName, byte[] value)
		{
		}

		#endregion

		#region IDressupObject properties

		// METHOD: GetQuestEventId
		// ARGUMENTS: none
		// RETURN: int
		// DESCRIPTION: Returns the ID of the quest event that unlocks this product.
		public int GetQuestEventId() { return 0; }

		// METHOD: GetThumbnail
		// ARGUMENTS: none
		// RETURN: string
		// DESCRIPTION: Returns the asset bundle name of the product's thumbnail image.
		public string GetThumbnail() { return string.Empty; }

		// METHOD: GetMinVipLevel
		// ARGUMENTS: none
		// RETURN: int
		// DESCRIPTION: Returns the minimum VIP level required to purchase the product.
		public int GetMinVipLevel() { return 0; }

		// METHOD: GetUnlockLevel
		// ARGUMENTS: none
		// RETURN: int
		// DESCRIPTION: Returns the level required to unlock the product.
		public int GetUnlockLevel() { return 1; }

		// METHOD: IsProduct
		// ARGUMENTS: none
		// RETURN: bool.
		// DESCRIPTION: Returns whether the object is actually a "Product" class.
		public bool IsProduct() { return false; }

		// METHOD: GetName
		// ARGUMENTS: none
		// RETURN: string
		// DESCRIPTION: Returns the product's localized name.
		public string GetName() { return string.Empty; }

		// METHOD: GetItemId
		// ARGUMENTS: none
		// RETURN: int
		// DESCRIPTION: Returns the Item ID of the product.
		public int GetItemId() { return ItemId; }

		// METHOD: GetProductId
		// ARGUMENTS: none
		// RETURN: int
		// DESCRIPTION: Returns the Product ID of the product.
		public int GetProductId() { return 0; }

		// METHOD: GetUnlockQuestId
		// ARGUMENTS: none
		// RETURN: int
		// DESCRIPTION: Returns the Quest ID which must be completed to unlock this product.
		public int GetUnlockQuestId() { return 0; }

        #endregion

        #region IUnlockableElement: Interface for game objects that can be unlocked

        /// <summary>
        /// Always unlocks as an item keyed by ItemId.
        /// </summary>
        public UnlockTypeEnum UnlockType { get { return UnlockTypeEnum.Item; } }

        public int UnlockId { get { return ItemId; } }

        public bool RequiresPurchaseInDressup { get { return false; } }

        /// <summary>
        /// Ordering follows insertion order of the rows, since the id is auto-incremented.
        /// </summary>
        public int SortId { get { return TestAssetId; } }

        #endregion

        #region Color Tags

        /// <summary>
        /// Runtime-only display state; it is never written to or read from the table.
        /// </summary>
        [Ignore] // indicates that this property should not be saved to database 
		public bool IsShowingInfo { get; set;  }

		/// <summary>
		/// Test assets carry no colour tags, so every slot reports 0.
		/// </summary>
		public int ColorTagId1 { get { return 0; } }

		public int ColorTagId2 { get { return 0; } }

		public int ColorTagId3 { get { return 0; } }

		#endregion

		#region Fashion Tags

		/// <summary>
		/// Likewise no fashion tags; every slot reports 0.
		/// </summary>
		public int FeatureTagId1 { get { return 0; } }

		public int FeatureTagId2 { get { return 0; } }

		public int FeatureTagId3 { get { return 0; } }

		public int FeatureTagId4 { get { return 0; } }

		public int FeatureTagId5 { get { return 0; } }

		public int FeatureTagId6 { get { return 0; } }

		#endregion

		#region Limited Time Only

		/// <summary>
		/// MinValue stands for no limited-time date.
		/// </summary>
		public DateTime GetDailyLimitedDate()
		{
			return DateTime.MinValue;
		}

		#endregion
	}
}
