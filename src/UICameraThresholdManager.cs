using UnityEngine;

public class UICameraThresholdManager : MonoBehaviour 
{
	public UICamera UICamera;
	
	// Use this for initialization
	void Awake() 
	{
		if(UICamera == null)
		{
			UICamera = NGUITools.FindInParents<UICamera>(gameObject);
		}
	}
	
	void Start() 
	{
		// Screen.dpi is 0 when unknown, in which case 64 is used.
		var dpi = Screen.dpi != 0 ? Screen.dpi : 64;
		var physicalHeight = Screen.height / dpi;
		// this value could be tweaked on a per project basis
		var mouseDragInches = 0.2f;
		// 0.2 inch, for example about 65 pixels at 326 dpi.
		var mouseDragThreasholdPixels = mouseDragInches * dpi;
		
		UICamera.mouseDragThreshold = mouseDragThreasholdPixels;
		UICamera.mouseClickThreshold = mouseDragThreasholdPixels;
		
		UICamera.touchClickThreshold = mouseDragThreasholdPixels;
		UICamera.touchDragThreshold = mouseDragThreasholdPixels;
	}
}
