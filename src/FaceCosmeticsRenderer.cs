using UnityEngine;
using EvdaFen.Imaging;
using EvdaFen.Imaging.JpegTurbo;

public class FaceCosmeticsRenderer : MonoBehaviour {

	public GameObject RGB_A_Prefab;
	public GameObject RGBA_Prefab;

	// Use this for initialization
	void Start () {
		// Only the separate RGB plus alpha prefab is created; RGBA_Prefab is not used here.
		GameObject.Instantiate(RGB_A_Prefab);
	}
	
	// Update is called once per frame
	void Update () {
	
	}

}
