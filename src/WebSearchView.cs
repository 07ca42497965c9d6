using UnityEngine;

public class WebSearchView : MonoBehaviour {

	/// <summary>
	/// Label that shows the title of the search view.
	/// </summary>
	public UILabel Title;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
