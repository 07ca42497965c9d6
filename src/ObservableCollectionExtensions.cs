using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Adds or removes many items of an observable collection, one change notice an item.
/// </summary>
public static class ObservableCollectionExtensions
{
    public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in new List<T>(items))
        {
            collection.Add(item);
        }
    }

    public static void RemoveRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in new List<T>(items))
        {
            collection.Remove(item);
        }
    }
}
