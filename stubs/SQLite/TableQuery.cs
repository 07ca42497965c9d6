// Stand-in for the sqlite-net fork's TableQuery<T>: reads the table's rows through the connection, then filters, orders and pages them.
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
        readonly Func<IEnumerable<T>, IEnumerable<T>> _shape;

        public TableQuery(SQLiteConnection conn) : this(conn, rows => rows) { }

        TableQuery(SQLiteConnection conn, Func<IEnumerable<T>, IEnumerable<T>> shape)
        {
            _conn = conn;
            _shape = shape;
        }

        public SQLiteConnection Connection { get { return _conn; } }
        public TableMapping Table { get { return _conn.GetMapping<T>(); } }

        ITableQuery<T> Then(Func<IEnumerable<T>, IEnumerable<T>> step)
        {
            var shape = _shape;
            return new TableQuery<T>(_conn, rows => step(shape(rows)));
        }

        public ITableQuery<T> Where(Expression<Func<T, bool>> predExpr)
        {
            var pred = predExpr.Compile();
            return Then(rows => rows.Where(pred));
        }

        public ITableQuery<T> OrderBy<U>(Expression<Func<T, U>> orderExpr)
        {
            var key = orderExpr.Compile();
            return Then(rows => rows.OrderBy(key));
        }

        public ITableQuery<T> OrderByDescending<U>(Expression<Func<T, U>> orderExpr)
        {
            var key = orderExpr.Compile();
            return Then(rows => rows.OrderByDescending(key));
        }

        public ITableQuery<T> ThenBy<U>(Expression<Func<T, U>> orderExpr)
        {
            var key = orderExpr.Compile();
            return Then(rows => ((IOrderedEnumerable<T>)rows).ThenBy(key));
        }

        public ITableQuery<T> ThenByDescending<U>(Expression<Func<T, U>> orderExpr)
        {
            var key = orderExpr.Compile();
            return Then(rows => ((IOrderedEnumerable<T>)rows).ThenByDescending(key));
        }

        public ITableQuery<T> Take(int n) { return Then(rows => rows.Take(n)); }
        public ITableQuery<T> Skip(int n) { return Then(rows => rows.Skip(n)); }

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
            var rows = _conn.DeferredQuery<T>("select * from \"" + Table.TableName + "\"");
            return _shape(rows).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
