// Stand-in for the sqlite-net fork's ISQLiteCommand.
using System.Collections.Generic;

namespace SQLite
{
    public interface ISQLiteCommand
    {
        string CommandText { get; set; }
        void Bind(object value);
        int ExecuteNonQuery();
        T ExecuteScalar<T>();
        List<T> ExecuteQuery<T>() where T : new();
    }
}
