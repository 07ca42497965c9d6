/*
 * Maps one row of the SQLite table "quest_event" holding an id, a name and a float Duration.
 * Quest.QuestEventTimeSpan reads that Duration through UserDataService and splits it into hours
 * and minutes. The IDataSetter methods assign the three properties by C# property name and ignore
 * every other name and every other value type.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
	[Table("quest_event")]
	public class QuestEvent : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("quest_event_id")]
		public int QuestEventId { get; set; }

		[Column("quest_event_name")]
		public string QuestEventName { get; set; }

		/// <summary>
		/// QuestEventTimeSpan works from this float's invariant-culture text, so only its printed
		/// digits count, and the fraction is rounded to whole minutes.
		/// </summary>
		[Column("duration")]
		public float Duration { get; set; }

		#region IDataSetter implementation
		#pragma warning disable 0693
		/// <summary>
		/// Only QuestEventId is routed; other int names reach the default and are ignored.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			switch (columnName) {
			case "QuestEventId": QuestEventId = value; break;
			default: break;
			}
		}

		public virtual void SetFloat(string columnName, float value)
		{
			switch (columnName) {
			case "Duration": Duration = value; break;
			default: break;
			}
		}

		public virtual void SetDouble(string columnName, double value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetBool(string columnName, bool value)
		{
			switch (columnName) {
			default: break;
			}
		}

		/// <summary>
		/// QuestEventName is the only string property; the setters after this one ignore every
		/// call.
		/// </summary>
		public virtual void SetString(string columnName, string value)
		{
			switch (columnName) {
			case "QuestEventName": QuestEventName = value; break;
			default: break;
			}
		}

		public virtual void SetDateTime(string columnName, DateTime value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetByte(string columnName, byte value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetSByte(string columnName, sbyte value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetInt16(string columnName, short value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetUInt16(string columnName, ushort value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetUInt32(string columnName, uint value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetLong(string columnName, long value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetDecimal(string columnName, decimal value)
		{
			switch (columnName) {
			default: break;
			}
		}

		public virtual void SetByteArray(string columnName, byte[] value)
		{
			switch (columnName) {
			default: break;
			}
		}
		#pragma warning restore 0693
		#endregion
	}
}
