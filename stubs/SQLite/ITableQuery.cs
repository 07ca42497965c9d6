// Stand-in for the sqlite-net fork's ITableQuery<T> (a query over one model table).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SQLite
{
    public interface ITableQuery<T> : IEnumerable<T> where T : new()
    {
        ITableQuery<T> Where(Expression<Func<T, bool>> predExpr);
        /// <summary>A second OrderBy orders within the first, as in sqlite-net.</summary>
        ITableQuery<T> OrderBy<U>(Expression<Func<T, U>> orderExpr);
        int Count();
        T First();
        T FirstOrDefault();
        T FirstOrDefault(Expression<Func<T, bool>> predExpr);
    }
}
