// Stand-in for the sqlite-net fork's ISQLiteCommand (a statement with its parameters).
namespace SQLite
{
    public interface ISQLiteCommand
    {
        int ExecuteNonQuery();
        T ExecuteScalar<T>();
    }
}
