/*
 * Holds a table of rows, where each row is a dictionary from column name to value, and the table
 * can carry a model, a header and extra data. Rows can be copied into subclasses of Row and read
 * with typed accessors that parse the string form of the stored value. Find filters the rows into
 * a new matrix that shares the same Row objects, and FindOne is Find capped at one result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using EvdaFen.Net.Protocol;

namespace EvdaFen.Net.Datamodel
{
	public class DataMatrix : Collection<DataMatrix.Row>
	{
		public class Row : Dictionary<string, object>
		{
			public Row() : base()
			{
			}

			/// <summary>
			/// Builds a new TRow and adds every entry of this row to it, leaving this row
			/// unchanged; the value objects themselves are shared, not cloned.
			/// </summary>
			public TRow ConvertTo<TRow>() where TRow : Row, new()
			{
				TRow item = new TRow();
				foreach (KeyValuePair<string, object> kvp in this)
				{
					item.Add(kvp.Key, kvp.Value);
				}
				return item;
			}

			/// <summary>
			/// Adds the entries of row into this row, so a key that is already present makes Add
			/// throw ArgumentException; the result is this row cast to TRow, which is null when
			/// this row is not a TRow.
			/// </summary>
			public TRow CopyFrom<TRow>(Row row) where TRow : Row, new()
			{
				foreach (KeyValuePair<string, object> kvp in row)
				{
					Add(kvp.Key, kvp.Value);
				}
				return this as TRow;
			}

			public Row CopyFrom(Row row)
			{
				foreach (KeyValuePair<string, object> kvp in row)
				{
					Add(kvp.Key, kvp.Value);
				}
				return this;
			}

			/// <summary>
			/// The indexer throws KeyNotFoundException for a missing key, so every typed accessor
			/// below throws it too.
			/// </summary>
			public object GetValue(string key)
			{
				return this[key];
			}

			public string GetValueAsString(string key)
			{
				object val = GetValue(key);
				if (val == null) return null;
				return val.ToString();
			}

			/// <summary>
			/// Parses the value's ToString form, so a stored "42" or 42 both give 42; a null or
			/// empty value gives 0, and non-numeric text makes int.Parse throw.
			/// </summary>
			public int GetValueAsInt(string key)
			{
				string val = GetValueAsString(key);
				if (string.IsNullOrEmpty(val)) return 0;
				return int.Parse(val);
			}

			public float GetValueAsFloat(string key)
			{
				string val = GetValueAsString(key);
				if (string.IsNullOrEmpty(val)) return 0;
				return float.Parse(val);
			}

			public Hashtable GetValueAsHashtable(string key)
			{
				return GetValue(key) as Hashtable;
			}
		}

		private DataModel.HeaderList header;
		private DataModel dataModel;
		private Dictionary<string, object> extraData;

		public DataMatrix() : this(null)
		{
		}

		public DataMatrix(DataModel dataModel) : this(dataModel, null)
		{
		}

		public DataMatrix(DataModel dataModel, DataModel.HeaderList header) : this(dataModel, header, null, null)
		{
		}

		public DataMatrix(DataModel dataModel, DataModel.HeaderList header, Collection<Row> data) : this(dataModel, header, data, null)
		{
		}

		public DataMatrix(DataModel dataModel, DataModel.HeaderList header, Dictionary<string, object> extraData) : this(dataModel, header, null, extraData)
		{
		}

		public DataMatrix(DataModel dataModel, DataModel.HeaderList header, Collection<Row> data, Dictionary<string, object> extraData)
		{
			this.dataModel = dataModel;
			this.header = header;
			this.extraData = extraData;

			if (data != null)
			{
				foreach (Row item in data)
				{
					base.Add(item);
				}
			}
		}

		public DataModel.HeaderList Header { get { if (header == null) header = new DataModel.HeaderList(); return header; } }
		public DataModel DataModel { get { return dataModel; } set { dataModel = value; } }
		public Dictionary<string, object> ExtraData { get { if (extraData == null) extraData = new Dictionary<string, object>(); return extraData; } }

		public DataMatrix Find(DataModel.Conditions conditions)
		{
			return Find(conditions, 0);
		}

		/// <summary>
		/// A row is added when every condition key exists in it with a non-null value whose Equals
		/// matches the condition value, so a boxed int 5 does not match a long 5; with no
		/// conditions the inner loop never runs and the result stays empty; a limit of 0 or less
		/// means no limit.
		/// </summary>
		public DataMatrix Find(DataModel.Conditions conditions, int limit)
		{
			DataMatrix dataMatrix = new DataMatrix();

			int conditionsCount = conditions.Count;
			int validParametersCount = 0;

			foreach (Row row in this)
			{
				validParametersCount = 0;

				foreach (KeyValuePair<string, object> item in conditions)
				{
					if (row.ContainsKey(item.Key) && row[item.Key] != null && row[item.Key].Equals(item.Value))
					{
						validParametersCount++;

						if (validParametersCount == conditionsCount)
						{
							dataMatrix.Add(row);
							break;
						}
					}
				}

				// This check runs after each row, so with limit 1 the scan stops right after the
				// first match.
				if (limit > 0 && limit == dataMatrix.Count)
				{
					break;
				}
			}

			return dataMatrix;
		}

		public Row FindOne(DataModel.Conditions conditions)
		{
			DataMatrix dataMatrix = Find(conditions, 1);

			if (dataMatrix.Count > 0)
			{
				return dataMatrix[0];
			}

			return null;
		}
	}
}
