/*
 * A sparse two-dimensional table that stores only non-default cells, in dictionaries keyed first
 * by row and then by column. Reading an absent cell returns default(T).
 */
using System;
using System.Collections.Generic;


class SparseMatrix<T> {

    protected Dictionary<int, Dictionary<int, T>> _rows;

    public SparseMatrix() {
        _rows = new Dictionary<int, Dictionary<int, T>>();
    }

    public T this[int row, int col] {
        get { return GetAt(row, col); }
        set { SetAt(row, col, value); }
    }

    public T GetAt(int row, int col) {
        Dictionary<int, T> cols;
        if (_rows.TryGetValue(row, out cols)) {
            T result = default(T);
            if (cols.TryGetValue(col, out result)) {
                return result;
            }
        }

        return default(T);
    }

    public void SetAt(int row, int col, T value) {
        // Assigning default deletes the cell, so storing 0 in a SparseMatrix<int> removes it
        // instead of storing it.
        if (EqualityComparer<T>.Default.Equals(value, default(T))) {
            RemoveAt(row, col);
            return;
        }

        Dictionary<int, T> cols;
        if (!_rows.TryGetValue(row, out cols)) {
            cols = new Dictionary<int, T>();
            _rows.Add(row, cols);
        }
        cols[col] = value;
    }

    public void RemoveAt(int row, int col) {
        Dictionary<int, T> cols;
        if (_rows.TryGetValue(row, out cols)) {
            cols.Remove(col);
            // Empty rows are dropped, so _rows holds only rows that contain data.
            if (cols.Count == 0) {
                _rows.Remove(row);
            }
        }
    }

    /// <summary>
    /// Yields nothing for an absent row; values come in dictionary order.
    /// </summary>
    public IEnumerable<T> GetRowData(int row) {
        Dictionary<int, T> cols;
        if (_rows.TryGetValue(row, out cols)) {
            foreach (var pair in cols) {
                yield return pair.Value;
            }
        }
    }

    public int GetRowDataCount(int row) {
        Dictionary<int, T> cols;
        if (_rows.TryGetValue(row, out cols)) {
            return cols.Count;
        }
        return 0;
    }

    /// <summary>
    /// Columns are not indexed, so this scans every row, and the cost grows with the row count.
    /// </summary>
    public IEnumerable<T> GetColumnData(int col) {
        foreach (var rowdata in _rows) {
            T result = default(T);
            if (rowdata.Value.TryGetValue(col, out result)) {
                yield return result;
            }
        }
    }

    /// <summary>
    /// Counts the rows that hold a value in this column.
    /// </summary>
    public int GetColumnDataCount(int col) {
        int count = 0;
        foreach (var rowdata in _rows) {
            if(rowdata.Value.ContainsKey(col)) {
                count++;
            }
        }
        return count;
    }

}
