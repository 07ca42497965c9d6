/*
 * Maps rows of the event_notification table, each holding an auto-incremented id, an event date
 * and a text. A data loader fills these rows through the IDataSetter methods, passing property
 * names. Only SetInt, SetString and SetDateTime recognise any name; every other setter ignores its
 * input. EventDateStamp derives Unix seconds from EventDate for callers that need a numeric time.
 */
using System;
using SQLite;
using EvdaFen.Data;

namespace SellaZo.Models.DB
{
	[Table("event_notification")]
	public class EventNotification : IDataAccessObject, IDataSetter
	{
		#region SQLite table fields
		[PrimaryKey, AutoIncrement, Column("event_notification_id")]
		public int EventNotificationId { get; set; }
		[Column("event_date")]
		public DateTime EventDate { get; set; }
		[Column("event_text")]
		public string EventText { get; set; }
		#endregion

		/// <summary>
		/// Converts EventDate to UTC and counts whole seconds since the Unix epoch, dropping any
		/// fraction; an event one day after the epoch yields 86400. ToUniversalTime treats a
		/// DateTime of unspecified kind as local time.
		/// </summary>
		[Ignore]
		public int EventDateStamp
		{
			get {
				return (int)(EventDate.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			}
		}
		
		#region IDataSetter members
		public virtual void SetInt(string columnName, int value)
		{
			// Matches the property name, not the column name event_notification_id; any other name
			// is ignored.
			switch (columnName)
			{
				case "EventNotificationId":
					EventNotificationId = value;
					break;
				default:
					break;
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
			switch (columnName)
			{
				case "EventText":
					EventText = value;
					break;
				default:
					break;
			}
		}
		
		public virtual void SetDateTime(string columnName, DateTime value)
		{
			switch (columnName)
			{
				case "EventDate":
					EventDate = value;
					break;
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
