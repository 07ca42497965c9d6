/*
 * Maps one row of the task table: a task with its quest, a prerequisite task id, a type code
 * stored as text, several numeric and string parameters and a gem skip cost. The type code is
 * compared against the string constants to give the matching TaskTypeEnum number, or to decide
 * whether the task carries a boutique filter. Integer columns are set through a static
 * name-to-index dictionary, built on first use and shared by all instances. String columns use a
 * plain switch.
 */
using System;
using System.Collections.Generic;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
	[Table("task")]
	public class Task : IDataAccessObject, IDataSetter
	{
		/// <summary>
		/// These are the text codes held in TaskType. Each equals the decimal form of the
		/// TaskTypeEnum member with the same name, and no codes 22 to 29 are defined.
		/// </summary>
		public const string StockProductBrand = "1";
		public const string StockProductCategory = "2";
		public const string PlaceFurnitureManufacturer = "3";
		public const string PlaceFurnitureType = "4";
		public const string CleanUp = "5";
		public const string DressupBrand = "6";
		public const string DressupCategory = "7";
		public const string Give = "8";
		public const string Text = "9";
		public const string DesignProductBrand = "10";
		public const string DesignProductCategory = "11";
		public const string EnterContest = "12";
		public const string GetContestReward = "13";
		public const string GetContestTopResult = "14";
		public const string DressMannequin = "15";
		public const string UnlockBoutique = "16";
		public const string WearLookItem = "17";
		public const string WearLookItemCategory = "18";
		public const string BeatDailySalesRecord = "19";
		public const string ReachLevel = "20";
		public const string ExpandBoutique = "21";
		public const string DressupTag = "30";
		public const string StockProductTag = "31";
		public const string PlaceFurnitureTag = "32";
		public const string VoteContest = "33";
		public const string AssistShopper = "34";
		public const string Snapshot = "35";

		/// <summary>
		/// Numeric twin of the string codes above; GetTaskTypeIntValue returns these values cast to
		/// int.
		/// </summary>
		public enum TaskTypeEnum : int {
			StockProductBrand = 1,
			StockProductCategory = 2,
			PlaceFurnitureManufacturer = 3,
			PlaceFurnitureType = 4,
			CleanUp = 5,
			DressupBrand = 6,
			DressupCategory = 7,
			Give = 8,
			Text = 9,
			DesignProductBrand = 10,
			DesignProductCategory = 11,
			EnterContest = 12,
			GetContestReward = 13,
			GetContestTopResult = 14,
			DressMannequin = 15,
			UnlockBoutique = 16,
			WearLookItem = 17,
			WearLookItemCategory = 18,
			BeatDailySalesRecord = 19,
			ReachLevel = 20,
			ExpandBoutique = 21,
			DressupTag = 30,
			StockProductTag = 31,
			PlaceFurnitureTag = 32,
			VoteContest = 33,
			AssistShopper = 34,
			Snapshot = 35,
		};

		#region DB mapped propeties

		[PrimaryKey, Column("task_id")]
		public int TaskId { get; set; }

		[Column("code")]
		public string Code { get; set; }

		[Indexed, Column("quest_id")]
		public int QuestId { get; set; }

		[Indexed, Column("prereq_task_id")]
		public int PrereqTaskId { get; set; }

		/// <summary>
		/// Kept as text, so the checks below compare it with the string constants rather than the
		/// enum.
		/// </summary>
		[Indexed, Column("task_type")]
		public string TaskType { get; set; }

		[Column("variable_c")]
		public int VariableC { get; set; }

		[Column("variable_d")]
		public int VariableD { get; set; }

		[Column("variable_x")]
		public int VariableX { get; set; }

		[Column("variable_y")]
		public int VariableY { get; set; }

		[Column("variable_s")]
		public string VariableS { get; set; }

		[Column("variable_n")]
		public int VariableN { get; set; }

		[Column("variable_z")]
		public int VariableZ { get; set; }

		[Column("skip_cost_gem")]
		public int SkipCostGem { get; set; }

		[Column("description")]
		public string Description { get; set; }

		#endregion

		#region IDataAccessObject

		/// <summary>
		/// Looks the name up in _intPropertyToFieldLookup, then switches on the index. For example,
		/// "VariableX" maps to 5, which sets VariableX.
		/// </summary>
		virtual public void SetInt(string columnName, int value)
		{
			// This guard is needed because Dictionary.TryGetValue throws ArgumentNullException on
			// a null key.
			if (columnName == null) {
				return;
			}

			// Built once, on the first non-null call, and shared by every Task instance; the
			// capacity of 10 matches its ten entries. Adding an int column means adding both an
			// entry here and a matching case below.
			if (_intPropertyToFieldLookup == null) {
				_intPropertyToFieldLookup = new Dictionary<string, int>(10)
				{
					{ "TaskId", 0 },
					{ "QuestId", 1 },
					{ "PrereqTaskId", 2 },
					{ "VariableC", 3 },
					{ "VariableD", 4 },
					{ "VariableX", 5 },
					{ "VariableY", 6 },
					{ "VariableN", 7 },
					{ "VariableZ", 8 },
					{ "SkipCostGem", 9 }
				};
			}

			int fieldIndex;
			// Unknown names leave the object unchanged.
			if (_intPropertyToFieldLookup.TryGetValue(columnName, out fieldIndex)) {
				switch (fieldIndex) {
				case 0 : TaskId = value; break;
				case 1 : QuestId = value; break;
				case 2 : PrereqTaskId = value; break;
				case 3 : VariableC = value; break;
				case 4 : VariableD = value; break;
				case 5 : VariableX = value; break;
				case 6 : VariableY = value; break;
				case 7 : VariableN = value; break;
				case 8 : VariableZ = value; break;
				case 9 : SkipCostGem = value; break;
				}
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
			// VariableS is the only parameter column of string type, so it is handled here and not
			// in SetInt.
			switch(columnName) {
				case "Code" : Code = value; break;
				case "TaskType" : TaskType = value; break;
				case "Description" : Description = value; break;
				case "VariableS" : VariableS = value; break;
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

		/// <summary>
		/// Static and filled lazily by SetInt. It stays null until the first SetInt call with a
		/// non-null name.
		/// </summary>
		private static Dictionary<string, int> _intPropertyToFieldLookup;

		/// <summary>
		/// Walks the constants in order using ordinal string equality. "31" returns 31
		/// (StockProductTag), while null, "25" or " 5" with a leading space match nothing and fall
		/// through to 0.
		/// </summary>
		public int GetTaskTypeIntValue() {
			if (TaskType == StockProductBrand) {
				return (int)TaskTypeEnum.StockProductBrand;
			} else if (TaskType == StockProductCategory) {
				return (int)TaskTypeEnum.StockProductCategory;
			} else if (TaskType == PlaceFurnitureManufacturer) {
				return (int)TaskTypeEnum.PlaceFurnitureManufacturer;
			} else if (TaskType == PlaceFurnitureType) {
				return (int)TaskTypeEnum.PlaceFurnitureType;
			} else if (TaskType == CleanUp) {
				return (int)TaskTypeEnum.CleanUp;
			} else if (TaskType == DressupBrand) {
				return (int)TaskTypeEnum.DressupBrand;
			} else if (TaskType == DressupCategory) {
				return (int)TaskTypeEnum.DressupCategory;
			} else if (TaskType == Give) {
				return (int)TaskTypeEnum.Give;
			} else if (TaskType == Text) {
				return (int)TaskTypeEnum.Text;
			} else if (TaskType == DesignProductBrand) {
				return (int)TaskTypeEnum.DesignProductBrand;
			} else if (TaskType == DesignProductCategory) {
				return (int)TaskTypeEnum.DesignProductCategory;
			} else if (TaskType == EnterContest) {
				return (int)TaskTypeEnum.EnterContest;
			} else if (TaskType == GetContestReward) {
				return (int)TaskTypeEnum.GetContestReward;
			} else if (TaskType == GetContestTopResult) {
				return (int)TaskTypeEnum.GetContestTopResult;
			} else if (TaskType == DressMannequin) {
				return (int)TaskTypeEnum.DressMannequin;
			} else if (TaskType == UnlockBoutique) {
				return (int)TaskTypeEnum.UnlockBoutique;
			} else if (TaskType == WearLookItem) {
				return (int)TaskTypeEnum.WearLookItem;
			} else if (TaskType == WearLookItemCategory) {
				return (int)TaskTypeEnum.WearLookItemCategory;
			} else if (TaskType == BeatDailySalesRecord) {
				return (int)TaskTypeEnum.BeatDailySalesRecord;
			} else if (TaskType == ReachLevel) {
				return (int)TaskTypeEnum.ReachLevel;
			} else if (TaskType == ExpandBoutique) {
				return (int)TaskTypeEnum.ExpandBoutique;
			} else if (TaskType == DressupTag) {
				return (int)TaskTypeEnum.DressupTag;
			} else if (TaskType == StockProductTag) {
				return (int)TaskTypeEnum.StockProductTag;
			} else if (TaskType == PlaceFurnitureTag) {
				return (int)TaskTypeEnum.PlaceFurnitureTag;
			} else if (TaskType == VoteContest) {
				return (int)TaskTypeEnum.VoteContest;
			} else if (TaskType == AssistShopper) {
				return (int)TaskTypeEnum.AssistShopper;
			} else if (TaskType == Snapshot) {
				return (int)TaskTypeEnum.Snapshot;
			}
			// 0 is not a TaskTypeEnum member, so it marks a TaskType that matched no constant.
			return 0;
		}

		// Helper properties

		public bool HasBoutiqueFilter {
			get {
				// True for eleven type codes: the stock, furniture, clean-up, mannequin, shopper,
				// snapshot and expand types. The dressup, design, contest, give, text, unlock,
				// wear, sales and level types give false, as does null.
				return (TaskType == StockProductBrand ||
				        TaskType == StockProductCategory ||
				        TaskType == PlaceFurnitureType ||
				        TaskType == PlaceFurnitureManufacturer ||
				        TaskType == CleanUp ||
				        TaskType == DressMannequin ||
				        TaskType == StockProductTag ||
				        TaskType == AssistShopper ||
				        TaskType == Snapshot ||
				        TaskType == ExpandBoutique ||
				        TaskType == PlaceFurnitureTag);
			}
		}
	}
}
