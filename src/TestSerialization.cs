/*
 * Holds serialized base vertex positions and an array of Vector3List targets, with no behaviour.
 */
using UnityEngine;

using M = System.Collections.Generic;
using N = System.Linq;
 
public class TestSerialization : MonoBehaviour {

	 public Vector3[] BaseVertices;
	 
	 public Vector3List[] Targets;
	 
}
