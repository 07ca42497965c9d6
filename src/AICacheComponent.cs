/*
 * Builds a name-to-prefab lookup from the assigned prefab array once at Start, skipping null
 * entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class AICacheComponent : MonoBehaviour
{
	public GameObject[] AIPrefabs;

	private Dictionary<string, GameObject> _AIPrefabsDictionary = new Dictionary<string, GameObject>();
	public Dictionary<string, GameObject> AIPrefabsDictionary { get { return _AIPrefabsDictionary; } }


	void Start ()
	{
		for (int i = 0; i < AIPrefabs.Length; i++) {
			if (AIPrefabs[i] != null) {
				// Prefab names must be unique, since Add throws on a repeated key.
				AIPrefabsDictionary.Add (AIPrefabs[i].name, AIPrefabs[i]);
			}
		}
	}
}
