/*
 * Maps one row of the SQLite table "quest_prerequisite", linking a quest by QuestId to one
 * condition made of a type string PreType and an int PreValue. IsTypeQuest tests that type against
 * the "quest" constant. The IDataSetter methods fill the four properties by C# property name and
 * ignore everything else.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
	[Table("quest_prerequisite")]
	public class QuestPrerequisite : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("quest_prerequisite_id")]
		public int	QuestPrerequisiteId { get; set; }

		/// <summary>
		/// QuestId and PreType are the only [Indexed] columns besides the key, so SQLite keeps
		/// indexes on these two.
		/// </summary>
		[Indexed]
		[Column("quest_id")]
		public int	QuestId { get; set; }

		[Indexed]
		[Column("pre_type")]
		public string PreType { get; set; }

		[Column("pre_value")]
		public int	PreValue { get; set; }

		public const string TypeQuest = "quest";

		/// <summary>
		/// Uses ==, an ordinal, case-sensitive match, so "Quest" or a null PreType gives false.
		/// </summary>
		public bool IsTypeQuest() {
			return PreType == TypeQuest;
		}

		#region IDataSetter implementation

		/// <summary>
		/// Keys are property names such as "PreValue", not column names such as "pre_value";
		/// unlisted names are ignored.
		/// </summary>
		public virtual void SetInt (string columnName, int value)
		{
			switch (columnName) {
			case "QuestPrerequisiteId":	QuestPrerequisiteId = value; break;
			case "QuestId": QuestId = value; 			 		 break;
			case "PreValue": PreValue = value; 			 		 break;
			default: break;
			}
		}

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
		/// PreType is the only string property routed; other names leave the row unchanged.
		/// </summary>
		public virtual void SetString (string columnName, string value)
		{
			switch (columnName) {
			case "PreType":	PreType = value; break;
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
