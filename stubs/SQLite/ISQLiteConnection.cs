// Stand-in for the sqlite-net fork's ISQLiteConnection (what the game's services hold).
using System;
using System.Collections;
using System.Collections.Generic;

namespace SQLite
{
    public interface ISQLiteConnection : IDisposable
    {
        bool IsInTransaction { get; }

        void BeginTransaction();
        void Commit();
        void Rollback();
        void RunInTransaction(Action action);
        void Close();

        ISQLiteCommand CreateCommand(string cmdText, params object[] ps);
        int CreateTable<T>();
        int DropTable<T>();
        int Execute(string query, params object[] args);
        T ExecuteScalar<T>(string query, params object[] args);

        List<object[]> Query(string query, params object[] args);
        List<object> Query(ITableMapping map, string query, params object[] args);
        List<T> Query<T>(string query, params object[] args) where T : new();
        IEnumerable<object> DeferredQuery(ITableMapping map, string query, params object[] args);
        IEnumerable<T> DeferredQuery<T>(string query, params object[] args) where T : new();
        ITableQuery<T> Table<T>() where T : new();
        ITableMapping GetMapping(Type type);

        object Find(object pk, ITableMapping map);
        T Find<T>(object pk) where T : new();
        T Get<T>(object pk) where T : new();

        int Insert(object obj);
        int Insert(object obj, string extra);
        int Insert(object obj, Type objType);
        int Insert(object obj, string extra, Type objType);
        int InsertAll(IEnumerable objects, bool beginTransaction = true);
        int Update(object obj);
        int Update(object obj, Type objType);
        int Delete(object objectToDelete);
        int Delete<T>(object primaryKey);
        int DeleteAll<T>();
    }
}
