using UnityEngine;

/// <summary>
/// A MonoBehaviour with empty Start and Update. It maps no sheet columns and is unrelated to
/// GeneralConfigRecord.
/// </summary>
public class GeneralconfigtRecord : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	
	
}
