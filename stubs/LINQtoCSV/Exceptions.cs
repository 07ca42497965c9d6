// Stand-in for LINQtoCSV's exceptions (a file or data error, and the collection of data errors).
using System;
using System.Collections.Generic;

namespace LINQtoCSV
{
    public class LINQtoCSVException : Exception
    {
        public LINQtoCSVException(string message) : base(message) { }
    }

    /// <summary>The data errors of one read, raised together.</summary>
    public class AggregatedException : LINQtoCSVException
    {
        public AggregatedException(string fileName, List<Exception> errors)
            : base(string.Format("{0} error(s) reading {1}: {2}", errors.Count, fileName, string.Join(" | ", errors.ConvertAll(e => e.Message))))
        {
        }
    }
}
