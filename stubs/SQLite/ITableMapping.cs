// Stand-in for the sqlite-net fork's ITableMapping (a model type's table).
namespace SQLite
{
    public interface ITableMapping
    {
        string TableName { get; }
    }
}
