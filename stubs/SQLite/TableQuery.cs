// Stand-in for the sqlite-net fork's TableQuery<T>: reads the table's rows through the connection, then filters, orders and pages them in memory.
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
        // Like sqlite-net: the where clauses all apply, then the orderings in the order given, then offset and limit.
        List<Func<T, bool>> _wheres = new List<Func<T, bool>>();
        List<KeyValuePair<Func<T, object>, bool>> _orders = new List<KeyValuePair<Func<T, object>, bool>>();
        int? _limit, _offset;

        public TableQuery(SQLiteConnection conn) { _conn = conn; }

        public SQLiteConnection Connection { get { return _conn; } }
        public TableMapping Table { get { return _conn.GetMapping<T>(); } }

        TableQuery<T> Clone()
        {
            var q = (TableQuery<T>)MemberwiseClone();
            q._wheres = new List<Func<T, bool>>(_wheres);
            q._orders = new List<KeyValuePair<Func<T, object>, bool>>(_orders);
            return q;
        }

        public ITableQuery<T> Where(Expression<Func<T, bool>> predExpr)
        {
            var q = Clone();
            q._wheres.Add(predExpr.Compile());
            return q;
        }

        ITableQuery<T> Order<U>(Expression<Func<T, U>> orderExpr, bool descending)
        {
            var key = orderExpr.Compile();
            var q = Clone();
            q._orders.Add(new KeyValuePair<Func<T, object>, bool>(row => key(row), descending));
            return q;
        }

        public ITableQuery<T> OrderBy<U>(Expression<Func<T, U>> orderExpr) { return Order(orderExpr, false); }
        public ITableQuery<T> OrderByDescending<U>(Expression<Func<T, U>> orderExpr) { return Order(orderExpr, true); }
        public ITableQuery<T> ThenBy<U>(Expression<Func<T, U>> orderExpr) { return Order(orderExpr, false); }
        public ITableQuery<T> ThenByDescending<U>(Expression<Func<T, U>> orderExpr) { return Order(orderExpr, true); }

        public ITableQuery<T> Take(int n)
        {
            var q = Clone();
            q._limit = n;
            return q;
        }

        public ITableQuery<T> Skip(int n)
        {
            var q = Clone();
            q._offset = n;
            return q;
        }

        public T ElementAt(int index) { return Enumerable.ElementAt(this, index); }
        public int Count() { return Enumerable.Count(this); }
        public int Count(Expression<Func<T, bool>> predExpr) { return Where(predExpr).Count(); }
        public T First() { return Enumerable.First(this); }
        public T FirstOrDefault() { return Enumerable.FirstOrDefault(this); }
        public T First(Expression<Func<T, bool>> predExpr) { return Where(predExpr).First(); }
        public T FirstOrDefault(Expression<Func<T, bool>> predExpr) { return Where(predExpr).FirstOrDefault(); }
        public List<T> ToList() { return Enumerable.ToList(this); }
        public T[] ToArray() { return Enumerable.ToArray(this); }

        public IEnumerator<T> GetEnumerator()
        {
            IEnumerable<T> rows = _conn.DeferredQuery<T>("select * from \"" + Table.TableName + "\"");
            foreach (var where in _wheres) rows = rows.Where(where);
            IOrderedEnumerable<T> ordered = null;
            foreach (var o in _orders)
                ordered = ordered == null
                    ? (o.Value ? rows.OrderByDescending(o.Key) : rows.OrderBy(o.Key))
                    : (o.Value ? ordered.ThenByDescending(o.Key) : ordered.ThenBy(o.Key));
            rows = ordered ?? rows;
            if (_offset.HasValue) rows = rows.Skip(_offset.Value);
            if (_limit.HasValue) rows = rows.Take(_limit.Value);
            return rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
