/*
 * Maps one row of the SQLite table "reward_deal_set" and derives three image paths from its id.
 * The IDataSetter methods fill the four int properties and DisplayName by C# property name. Any
 * other name, and every call to the other typed setters, is ignored.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
	[Table("reward_deal_set")]
	public class RewardDealSet : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("reward_deal_set_id")]
		public int RewardDealSetId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }

		[Column("unlock_level")]
		public int UnlockLevel { get; set; }

		[Column("reward_deal_set_order")]
		public int RewardDealSetOrder { get; set; }
		
		[Column("reward_gem")]
		public int RewardGem { get; set; }

		/// <summary>
		/// All three paths use only RewardDealSetId and differ by folder: id 7 gives
		/// "RewardDealSet/7.png", "RewardDealSet/Icon/7.png" and "RewardDealSet/Colorless/7.png".
		/// </summary>
		public string ImagePath {
			get { return string.Format("RewardDealSet/{0}.png",RewardDealSetId); }
		}
		public string IconPath {
			get { return string.Format("RewardDealSet/Icon/{0}.png",RewardDealSetId); }
		}
		public string ColorlessIconPath {
			get { return string.Format("RewardDealSet/Colorless/{0}.png",RewardDealSetId); }
		}

		#region IDataSetter implementation

		/// <summary>
		/// Keys such as "RewardDealSetOrder" are property names, not the column name
		/// "reward_deal_set_order"; unlisted names are ignored.
		/// </summary>
		public virtual void SetInt (string columnName, int value)
		{
			switch (columnName) {
			case "RewardDealSetId":	RewardDealSetId = value; 	break;
			case "UnlockLevel"	  :	UnlockLevel = value; 		break;
			case "RewardGem"	  :	RewardGem = value; 			break;
			case "RewardDealSetOrder": RewardDealSetOrder = value; 	break;
			default: break;
			}
		}

		/// <summary>
		/// Float, double and bool values are never stored; RewardDealSet has no property of those
		/// types.
		/// </summary>
		public virtual void SetFloat (string columnName, float value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetDouble (string columnName, double value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetBool (string columnName, bool value)
		{
			switch (columnName) {

			default: break;
			}
		}

		/// <summary>
		/// DisplayName is the only string property; other names leave the row unchanged.
		/// </summary>
		public virtual void SetString (string columnName, string value)
		{
			switch (columnName) {
			case "DisplayName": DisplayName = value; 					 	 break;

			default: break;
			}
		}

		public virtual void SetDateTime (string columnName, DateTime value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetByte (string columnName, byte value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetSByte (string columnName, sbyte value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetInt16 (string columnName, short value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetUInt16 (string columnName, ushort value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetUInt32 (string columnName, uint value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetLong (string columnName, long value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetDecimal (string columnName, decimal value)
		{
			switch (columnName) {

			default: break;
			}
		}

		public virtual void SetByteArray (string columnName, byte[] value)
		{
			switch (columnName) {

			default: break;
			}
		}

		#endregion
	}
}
