// Stand-in for the sqlite-net fork's SQLiteException (errors from the database engine).
using System;

namespace SQLite
{
    public class SQLiteException : Exception
    {
        public SQLiteException(string message, Exception inner = null) : base(message, inner) { }
    }
}
