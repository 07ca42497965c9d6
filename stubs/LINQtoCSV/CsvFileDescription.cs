// Stand-in for LINQtoCSV's CsvFileDescription (the layout of a CSV file and how strictly to read it).
namespace LINQtoCSV
{
    public class CsvFileDescription
    {
        public char SeparatorChar { get; set; } = ',';
        public bool FirstLineHasColumnNames { get; set; } = true;
        /// <summary>Only members with CsvColumnAttribute are columns when true.</summary>
        public bool EnforceCsvColumnAttribute { get; set; }
        /// <summary>Culture for parsing numbers and dates.</summary>
        public string FileCultureName { get; set; } = System.Globalization.CultureInfo.CurrentCulture.Name;
        /// <summary>Fields past the last known column are skipped instead of raising an error.</summary>
        public bool IgnoreTooManyDataFieldsException { get; set; }
        /// <summary>Reading stops with an AggregatedException once this many data errors are collected.</summary>
        public int MaximumNbrExceptions { get; set; } = 100;
    }
}
