// Stand-in for the sqlite-net fork's SQLiteCommand (a statement with its parameters, run on its connection).
using System.Collections.Generic;
using System.Linq;

namespace SQLite
{
    public class SQLiteCommand : ISQLiteCommand
    {
        readonly SQLiteConnection _conn;
        readonly List<object> _args;

        public SQLiteCommand(SQLiteConnection conn, string commandText, params object[] args)
        {
            _conn = conn;
            CommandText = commandText;
            _args = (args ?? new object[0]).ToList();
        }

        public string CommandText { get; set; }
        public void Bind(object value) { _args.Add(value); }
        public int ExecuteNonQuery() { return _conn.Execute(CommandText, _args.ToArray()); }
        public T ExecuteScalar<T>() { return _conn.ExecuteScalar<T>(CommandText, _args.ToArray()); }
        public List<T> ExecuteQuery<T>() where T : new() { return _conn.Query<T>(CommandText, _args.ToArray()); }
    }
}
