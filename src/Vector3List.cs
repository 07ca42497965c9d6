using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A serializable list of points, so that an array of them (one list a target) can be serialized.
/// </summary>
[System.Serializable]
public class Vector3List
{
	public List<Vector3> Vertices = new List<Vector3>();
}
