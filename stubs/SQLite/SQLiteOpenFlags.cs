// Stand-in for the sqlite-net fork's SQLiteOpenFlags (the values of sqlite3_open_v2).
using System;

namespace SQLite
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1, ReadWrite = 2, Create = 4,
        NoMutex = 0x8000, FullMutex = 0x10000,
        SharedCache = 0x20000, PrivateCache = 0x40000,
    }
}
