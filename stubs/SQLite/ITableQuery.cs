// Stand-in for the sqlite-net fork's ITableQuery<T> (a query over one model table).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SQLite
{
    public interface ITableQuery<T> : IEnumerable<T> where T : new()
    {
        ITableQuery<T> Where(Expression<Func<T, bool>> predExpr);
        ITableQuery<T> OrderBy<U>(Expression<Func<T, U>> orderExpr);
        ITableQuery<T> OrderByDescending<U>(Expression<Func<T, U>> orderExpr);
        ITableQuery<T> ThenBy<U>(Expression<Func<T, U>> orderExpr);
        ITableQuery<T> ThenByDescending<U>(Expression<Func<T, U>> orderExpr);
        ITableQuery<T> Take(int n);
        ITableQuery<T> Skip(int n);
        T ElementAt(int index);
        int Count();
        int Count(Expression<Func<T, bool>> predExpr);
        T First();
        T FirstOrDefault();
        T First(Expression<Func<T, bool>> predExpr);
        T FirstOrDefault(Expression<Func<T, bool>> predExpr);
    }
}
