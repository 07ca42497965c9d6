// Stand-in for LINQtoCSV's CsvColumnAttribute (how a record property maps to a CSV column).
using System;

namespace LINQtoCSV
{
    [AttributeUsage(AttributeTargets.Property)]
    public class CsvColumnAttribute : Attribute
    {
        /// <summary>The column's header name; the property name when not set.</summary>
        public string Name { get; set; }
        /// <summary>Orders the columns when the file has no header line.</summary>
        public int FieldIndex { get; set; } = int.MaxValue;
        /// <summary>An empty field leaves the default value instead of raising an error.</summary>
        public bool CanBeNull { get; set; } = true;
    }
}
