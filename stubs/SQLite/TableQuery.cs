// Stand-in for the sqlite-net fork's TableQuery<T>: reads the table's rows through the connection, then filters and orders them in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SQLite
{
    public class TableQuery<T> : ITableQuery<T> where T : new()
    {
        readonly SQLiteConnection _conn;
        // Like sqlite-net: all where clauses apply, then the orderings in the order given.
        readonly List<Func<T, bool>> _wheres = new List<Func<T, bool>>();
        readonly List<Func<T, object>> _orders = new List<Func<T, object>>();

        public TableQuery(SQLiteConnection conn) { _conn = conn; }

        TableQuery<T> Clone()
        {
            var q = new TableQuery<T>(_conn);
            q._wheres.AddRange(_wheres);
            q._orders.AddRange(_orders);
            return q;
        }

        public ITableQuery<T> Where(Expression<Func<T, bool>> predExpr)
        {
            var q = Clone();
            // Any compiled C# predicate works here. sqlite-net turns the expression into SQL and
            // throws NotSupportedException for expressions it cannot translate.
            q._wheres.Add(predExpr.Compile());
            return q;
        }

        public ITableQuery<T> OrderBy<U>(Expression<Func<T, U>> orderExpr)
        {
            var key = orderExpr.Compile();
            var q = Clone();
            q._orders.Add(row => key(row));
            return q;
        }

        /// <summary>
        /// Counts by reading every row through the connection, where sqlite-net runs select
        /// count(*).
        /// </summary>
        public int Count() { return Enumerable.Count(this); }
        public T First() { return Enumerable.First(this); }
        public T FirstOrDefault() { return Enumerable.FirstOrDefault(this); }
        public T FirstOrDefault(Expression<Func<T, bool>> predExpr) { return Where(predExpr).FirstOrDefault(); }

        public IEnumerator<T> GetEnumerator()
        {
            IEnumerable<T> rows = _conn.DeferredQuery<T>("select * from \"" + _conn.GetMapping<T>().TableName + "\"");
            foreach (var where in _wheres) rows = rows.Where(where);
            IOrderedEnumerable<T> ordered = null;
            foreach (var key in _orders) ordered = ordered == null ? rows.OrderBy(key) : ordered.ThenBy(key);
            return (ordered ?? rows).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
