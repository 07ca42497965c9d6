/*
 * Maps one row of the SQLite table "quick_sell" with an id, a count of seconds and a gem amount.
 * Only SetInt stores anything. It has no default case, so unknown names change nothing, and every
 * other setter has an empty body.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
	[Table("quick_sell")]
	public class QuickSell : IDataAccessObject, IDataSetter
	{
		/// <summary>
		/// AutoIncrement lets SQLite assign the key when a row is inserted, so a new instance can
		/// be saved with QuickSellId left at 0.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		[Column("quick_sell_id")]
		public int QuickSellId { get; set; }

		[Column("estimate_seconds_left")]
		public int EstimateSecondsLeft { get; set; }

		[Column("required_gem")]
		public int RequiredGem { get; set; }

		#region IDataSetter implementation
		/// <summary>
		/// Keys are C# property names such as "RequiredGem", not column names such as
		/// "required_gem".
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			switch (columnName) {
			case "QuickSellId": QuickSellId = value;					break;
			case "EstimateSecondsLeft": EstimateSecondsLeft = value;	break;
			case "RequiredGem": RequiredGem = value;					break;
			}
		}

		public virtual void SetFloat(string columnName, float value)
		{
		}

		public virtual void SetDouble (string columnName, double value)
		{
		}

		public virtual void SetBool(string columnName, bool value)
		{
		}

		public virtual void SetString(string columnName, string value)
		{
		}

		public virtual void SetDateTime(string columnName, DateTime value)
		{
		}

		public virtual void SetByte (string columnName, byte value)
		{
		}

		public virtual void SetSByte (string columnName, sbyte value)
		{
		}

		public virtual void SetInt16 (string columnName, short value)
		{
		}

		public virtual void SetUInt16 (string columnName, ushort value)
		{
		}

		public virtual void SetUInt32 (string columnName, uint value)
		{
		}

		public virtual void SetLong (string columnName, long value)
		{
		}

		public virtual void SetDecimal (string columnName, decimal value)
		{
		}

		public virtual void SetByteArray(string columnName, byte[] value)
		{
		}
		#endregion
	}
}
