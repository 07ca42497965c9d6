/*
 * Copies an ArrayList into a typed List in order, casting each element to T; an element of another
 * type throws.
 */
using System.Collections;
using System.Collections.Generic;

public static class ArrayListExtensions {
    public static List<T> ToList<T>(this ArrayList arrayList) {
        List<T> list = new List<T>(arrayList.Count);
        foreach (T instance in arrayList) {
            list.Add(instance);
        }
        return list;
    }
}
