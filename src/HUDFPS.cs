/*
 * Shows a small frames-per-second widget. Update averages the per-frame rate over each interval,
 * then appends a coloured column to a history and rebuilds a texture from it. OnGUI draws that
 * texture with the current value as text, coloured by the same 10 and 30 thresholds. The widget's
 * width sets how many history entries are kept, and its height sets the length of each column.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUDFPS : DevSingleTon<HUDFPS> {
	public Rect widgetRect = new Rect(10 , 10 , 50 , 50);
	public float updateInterval = 0.5F;
	
	private float  accumulate  = 0;
	private int    frames     = 0;
	private float  timeCount  = 0;
	private float  fps        = 0;
	
	private List<EachBar> fpsHistory;
	private Texture2D fpsImg;
	private int fpsWidth,fpsHeight;
	
	public ColorSet colorSet;
	
	private GUIStyle ImageStyle = new GUIStyle();
	
	public void OnEnable ()
	{
		this.fpsWidth = Mathf.FloorToInt(this.widgetRect.width);
		this.fpsHeight = Mathf.FloorToInt(this.widgetRect.height);
		// Starting the countdown at the full interval means the first sample arrives after
		// updateInterval seconds.
		this.timeCount = this.updateInterval;
		this.fpsHistory = new List<EachBar>(this.fpsWidth);
		
		// Only GUI calls with explicit rects are used, so Unity's layout pass for OnGUI can be
		// skipped.
		useGUILayout = false;
		
		ImageStyle.fixedWidth = this.fpsWidth;
		ImageStyle.fixedHeight = this.fpsHeight;
		ImageStyle.fontSize = 10;
		ImageStyle.padding.top = 5;
		ImageStyle.padding.bottom = 5;
		ImageStyle.padding.left = 5;
		ImageStyle.padding.right = 5;
	}
	
	void Update(){
		FPSUpdate();
	}
	
	public void OnGUI(){
		FPSDisplay();
	}
	
	void FPSUpdate(){
		this.timeCount  -= Time.deltaTime;
		// timeScale divided by deltaTime gives the scaled rate of this frame; at scale 1 and 0.02
		// s per frame this adds 50.
		this.accumulate += Time.timeScale / Time.deltaTime;
		this.frames ++;
		if (this.timeCount <= 0) {
			// This is the mean of the per-frame rates, not the frame count divided by elapsed
			// time.
			this.fps = this.accumulate / this.frames;
			this.timeCount = this.updateInterval;
			this.accumulate = 0.0f;
			this.frames = 0;
			
			this.fpsHistory.Add(new EachBar(Mathf.FloorToInt(this.fps),this.colorSet,this.fpsHeight));
			// Trims the oldest entries so that at most fpsWidth remain; with width 50 and 50
			// entries, RemoveRange removes 0.
			if(this.fpsHistory.Count >= this.fpsWidth)
			     this.fpsHistory.RemoveRange(0 , this.fpsHistory.Count - this.fpsWidth);
			this.fpsImg = FPSImage();
			Resources.UnloadUnusedAssets ();
		}
    }
    
    public void FPSDisplay(){
    	if(fps < 10f) ImageStyle.normal.textColor = Color.red; else if(fps < 30f) ImageStyle.normal.textColor = Color.yellow;
    	else ImageStyle.normal.textColor = Color.green;
    	string _fpsUnit =  string.Format("{0:F2} FPS" , fps);
    	GUI.DrawTexture(widgetRect , fpsImg , ScaleMode.StretchToFill , true);
    	GUI.Label(this.widgetRect , _fpsUnit , ImageStyle);
	}
    

	public Texture2D FPSImage()
	{
		// The buffer gets fpsHeight pixels for each of fpsWidth history slots, matching the
		// texture's width-by-height pixel count, with empty columns padding the slots that have no
		// history yet.
		var img = new Texture2D(fpsWidth, fpsHeight);
		var totalPixels = new List<Color32>(fpsWidth * fpsHeight);
		var empty = new List<Color32>(fpsHeight);
		for (int i = 0; i < fpsHeight; i++)  empty.Add(colorSet.none);
		for (int i = 0; i < fpsWidth; i++) {
			if (fpsHistory.Count > i)
				totalPixels.AddRange(new List<Color32>(fpsHistory[i].bar));
			else
				totalPixels.AddRange(empty);
		}
		img.SetPixels32(totalPixels.ToArray());
		img.Apply(false);
		img.Rotate(Texture2DExtensions.Rotation.Left);
		
		return img;
	}
	
	public class EachBar
	{
		public EachBar(int _fps ,ColorSet _colorSet , int _maxLength)
		{
			this.bar = new Color32[_maxLength];  //Because bar should be equal to fps height
			var best = _colorSet.fast;
			// A rate below 10 picks slow, below 30 picks normal, and anything else picks fast.
			if(_fps < 10) best = _colorSet.slow;
			else if(_fps < 30) best = _colorSet.normal;
			// Pixels below the marker blend the band colour toward none; with blend 0.5 they sit
			// halfway between the two.
			var normal = (Color32)Color.Lerp(best,_colorSet.none,_colorSet.blend);
			var none = _colorSet.none;
			// Clamps the rate into the bar's index range; a rate of 72 with length 50 gives 49.
			// That index gets the full colour, lower indices the blended colour, and higher ones
			// none.
			int fpsValue = Mathf.Clamp(_fps ,0, _maxLength - 1);
			for(int i = 0;i < _maxLength;i++)
			{
				     if(i == fpsValue) this.bar[i] = best;
				else if(i < fpsValue) this.bar[i] = normal;
				else  this.bar[i] = none;
			}
		}
		public Color32[] bar{get;private set;}
	}
	
	[System.Serializable]
	public class ColorSet
	{
		public Color32 fast 	= new Color(0f , 1f , 0f , 1f);
		public Color32 normal 	= new Color(1f , 1f , 0f , 1f);
		public Color32 slow 	= new Color(1f , 0f , 0f , 1f);
		/// <summary>
		/// Translucent black, used for empty pixels and as the blend target.
		/// </summary>
		public Color32 none 	= new Color(0f , 0f , 0f , 0.2f);
		public float blend 		= 0.5f;
	}
}
