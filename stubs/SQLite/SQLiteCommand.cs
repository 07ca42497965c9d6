// Stand-in for the sqlite-net fork's SQLiteCommand (a statement with its parameters, run on its connection).
namespace SQLite
{
    public class SQLiteCommand : ISQLiteCommand
    {
        readonly SQLiteConnection _conn;
        readonly string _text;
        readonly object[] _args;

        public SQLiteCommand(SQLiteConnection conn, string commandText, params object[] args)
        {
            _conn = conn;
            _text = commandText;
            _args = args;
        }

        public int ExecuteNonQuery() { return _conn.Execute(_text, _args); }
        public T ExecuteScalar<T>() { return _conn.ExecuteScalar<T>(_text, _args); }
    }
}
