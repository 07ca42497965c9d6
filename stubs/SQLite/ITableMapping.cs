// Stand-in for the sqlite-net fork's ITableMapping (a model type's table).
using System;

namespace SQLite
{
    public interface ITableMapping
    {
        Type MappedType { get; }
        string TableName { get; }
    }
}
