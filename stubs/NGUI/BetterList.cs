// Stand-in for NGUI's BetterList<T> (a growable list exposing size and its buffer).
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
    public T[] buffer = new T[0];
    public int size;

    public T this[int i]
    {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    public void Add(T item)
    {
        if (size == buffer.Length) System.Array.Resize(ref buffer, size == 0 ? 8 : size * 2);
        buffer[size++] = item;
    }

    public bool Remove(T item)
    {
        int i = IndexOf(item);
        if (i < 0) return false;
        RemoveAt(i);
        return true;
    }

    public void RemoveAt(int index)
    {
        for (int i = index; i < size - 1; i++) buffer[i] = buffer[i + 1];
        buffer[--size] = default(T);
    }

    public int IndexOf(T item)
    {
        for (int i = 0; i < size; i++) if (EqualityComparer<T>.Default.Equals(buffer[i], item)) return i;
        return -1;
    }

    public bool Contains(T item) { return IndexOf(item) >= 0; }

    /// <summary>
    /// Here Clear also throws the buffer away for a new empty array, while NGUI's BetterList.Clear
    /// only sets size to zero and keeps the buffer.
    /// </summary>
    public void Clear() { buffer = new T[0]; size = 0; }

    public T[] ToArray() { T[] a = new T[size]; System.Array.Copy(buffer, a, size); return a; }

    public IEnumerator<T> GetEnumerator() { for (int i = 0; i < size; i++) yield return buffer[i]; }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}
