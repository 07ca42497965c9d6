/*
 * Wraps a contest reward so it can appear as a dressup object and as an unlockable element. It
 * stores the contest id, item id and name passed to the constructor. On first use it fetches the
 * matching Item from the user data service, which supplies its thumbnail and its color and feature
 * tags. Unlock level, quest, VIP level and product id are fixed at zero, and purchase in dressup
 * is always required.
 */
using SellaZo.Models.DB;
using SQLite;
using System;

namespace SellaZo.Models.DB
{
   	public class ContestRewardItem : IDressupObject, IUnlockableElement
	{
		public ContestRewardItem (int contestId, int itemId, string name)
		{
			ItemId = itemId;
			ContestId = contestId;
			Name = name;
		}
		
		public int ContestId { get; protected set; }
		public int ItemId { get; protected set; }
		public string Name { get; protected set; }
		
		/// <summary>
		/// Cache for the looked-up Item. It stays null until Item is first read, and it stays null
		/// after a lookup that returns null, so the next read repeats the lookup.
		/// </summary>
		private Item _Item;
		
		private Item Item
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
            if (this.Item != null)
                return Item.Thumbnail;
            return null;
		}
		
		public int GetMinVipLevel()
		{
			return 0;
		}
		
		public int GetUnlockLevel()
		{
			return 0;
		}

		public int GetUnlockQuestId()
		{
			return 0;
		}
		
		public bool IsProduct()
		{
			return false;
		}

		public int GetProductId()
		{
			return 0;
		}

		public string GetName()
		{
			return Name;
		}
		
		public int GetItemId()
		{
			return ItemId;
		}
		
		public int GetQuestEventId()
		{
			return 0;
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
		
		public bool RequiresPurchaseInDressup
		{
			get {
				return true;
			}
		}
		
		/// <summary>
		/// Rewards sort by the contest they came from, so two rewards from the same contest share a
		/// sort key.
		/// </summary>
		public int SortId
		{
			get {
				return ContestId;
			}
		}

		public bool IsHidden {
			get {
				return false;
			}
		}
		#endregion
		
		/// <summary>
		/// [Ignore] keeps this flag out of the SQLite mapping, so it exists only on the in-memory
		/// object.
		/// </summary>
		[Ignore]
		public bool IsShowingInfo { get; set; }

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
		/// Always returns DateTime.MinValue, unlike YouCustomization, which returns the date stored
		/// in its row.
		/// </summary>
		public DateTime GetDailyLimitedDate()
		{
			return DateTime.MinValue;
		}
	}
}
