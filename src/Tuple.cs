/*
 * Immutable pair of two values, set in the constructor and read through properties.
 */
using UnityEngine;

public class Tuple<T, U>
{
	public Tuple(T item1, U item2)
	{
		Item1 = item1;
		Item2 = item2;
	}
	
	public T Item1 { get; private set; }
	public U Item2 { get; private set; }
}
