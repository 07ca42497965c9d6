/*
 * Maps one row of the special_deal_content table and exposes it as an unlockable element. A row
 * can be filled by the SQLite attribute mapping or by the name-keyed IDataSetter calls. Only the
 * SetString path derives DealContentType from the content type text. The explicit
 * IUnlockableElement members convert the stored unlock string and id into the interface's form.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
	[Table("special_deal_content")]
	public class SpecialDealContent : IDataAccessObject, IDataSetter, IUnlockableElement
	{
		public enum ContentType : int
		{
			SPECIAL_DEAL = 0, VIP = 1
		}

		#region DB mapped propeties

		[PrimaryKey, AutoIncrement, Column("special_deal_content_id")]
		public int SpecialDealContentId { get; set; }

		[Indexed, Column("special_deal_id")]
		public int ContentDealId { get; set; }

		[Column("content_type")]
		public string ContentTypeName { get; set; }

		[Column("unlock_type")]
		public string UnlockType { get; set; }

		[Column("unlock_id")]
		public int UnlockId { get; set; }

		[Column("quantity")]
		public int Quantity { get; set; }

		#endregion

		#region Helper properties

		/// <summary>
		/// Not stored. It is set only inside SetString when ContentTypeName arrives there, so
		/// assigning ContentTypeName directly leaves it at its previous value, which defaults to
		/// SPECIAL_DEAL.
		/// </summary>
		[Ignore]
		public ContentType DealContentType { get; set; }

		#endregion

		#region IDataAccessObject

		virtual public void SetInt(string columnName, int value)
		{
			// Keys are property names, not column names. An unknown or null name matches no case
			// and the value is dropped.
			switch (columnName) {
				case "SpecialDealContentId" : SpecialDealContentId = value; break;
				case "ContentDealId" : ContentDealId = value; break;
				case "UnlockId" : UnlockId = value; break;
				case "Quantity" : Quantity = value; break;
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
		}

		virtual public void SetString(string columnName, string value)
		{
			switch(columnName) {
				case "UnlockType" : UnlockType = value; break;
				// The test is an ordinal, case-sensitive substring match: "vip_bundle" gives VIP,
				// while "VIP" or "special" give SPECIAL_DEAL. The value must be non-null because
				// Contains is called on it.
				case "ContentTypeName" :  ContentTypeName = value; DealContentType = (ContentTypeName.Contains("vip")) ? ContentType.VIP : ContentType.SPECIAL_DEAL; break;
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

		#region IUnlockableElement interface

		/// <summary>
		/// Implemented explicitly because the public UnlockType is a string. This one converts that
		/// string through UserUnlockItem.GetUnlockTypeEnum each time it is read.
		/// </summary>
		UnlockTypeEnum IUnlockableElement.UnlockType { get { return UserUnlockItem.GetUnlockTypeEnum(UnlockType); } }

		public bool RequiresPurchaseInDressup { get { return false; } }

		public bool IsHidden {
			get { 
			       return false;
			}
		}

		int IUnlockableElement.UnlockId { get { return UnlockId; } }

		#endregion
	}
}
