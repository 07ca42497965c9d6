/*
 * Holds one app's display settings and poll limits, read from a loosely typed dictionary. The
 * internal constructor is the only code here that reads the source: it copies each scalar entry
 * through PJUtility.getString or PJUtility.getInt, then copies twelve nested maps entry by entry
 * into dictionaries this object owns. Because the maps are copied into new dictionaries, later
 * changes to the source maps don't reach this object. The properties expose the stored values,
 * most with setters and most virtual. Callers must pass a dictionary in which all twelve _res keys
 * hold Dictionary<string,object> values.
 */
using System.Collections;
using System.Collections.Generic;

public class PJApp 
{
	/// <summary>
	/// Identifiers and display settings follow, one field per key of the source dictionary; each
	/// field name matches its key exactly.
	/// </summary>
	private string appId;
	private string appName;
	/// <summary>
	/// Stored as int through PJUtility.getInt, like the other alpha, radius, close-button location,
	/// offset and poll-limit fields; every other scalar is a string.
	/// </summary>
	private int backgroundAlpha;
	private int backgroundCornerRadius;
	private string backgroundImageUrl;
	/// <summary>
	/// Six border image URLs, one for each of the _16x9, _3x2 and _4x3 names with _L and _P
	/// suffixes; the button URLs below use the same six suffixes.
	/// </summary>
	private string borderImageUrl_16x9_L;
	private string borderImageUrl_16x9_P;
	private string borderImageUrl_3x2_L;
	private string borderImageUrl_3x2_P;
	private string borderImageUrl_4x3_L;
	private string borderImageUrl_4x3_P;
	private string defaultImageUrl;
	/// <summary>
	/// Kept as text: the constructor reads it with getString, so any numeric use needs a conversion
	/// by the caller.
	/// </summary>
	private string borderWidth;
	private string buttonFontColor;
	private string buttonImageUrl_16x9_L;
	private string buttonImageUrl_16x9_P;
	private string buttonImageUrl_3x2_L;
	private string buttonImageUrl_3x2_P;
	private string buttonImageUrl_4x3_L;
	private string buttonImageUrl_4x3_P;
	private string buttonShadow;
	private string closeButtonImageUrl;
	private int closeButtonLocation;
	private int closeButtonOffsetX;
	private int closeButtonOffsetY;
	private string deviceId;
	private string fontName;
	private int imageCornerRadius;
	/// <summary>
	/// Three poll limits read as ints; this class stores them but never compares them against
	/// anything.
	/// </summary>
	private int maxPollsInARow;
	private int maxPollsPerDay;
	private int maxPollsPerSession;
	private int overlayAlpha;
	private string rewardImageUrl;
	private string sessionId;
	private string userId;
	private string customSoundUrl;
	private string customTapSoundUrl;
	/// <summary>
	/// These four start as string.Empty, but the constructor always overwrites them with
	/// getString's result, so the initial value is never what a caller sees.
	/// </summary>
	private string backgroundColor = string.Empty;
	private string borderColor = string.Empty;
	private string buttonColor = string.Empty;
	private string fontColor = string.Empty;
	/// <summary>
	/// Twelve maps, one per _res key, created empty here and filled only by the constructor's
	/// loops; each maps a key from the source map to that key's value passed through getString.
	/// </summary>
	private Dictionary<string,string> buttonImageUrl_16x9_L_res = new Dictionary<string,string>();
	private Dictionary<string,string> buttonImageUrl_16x9_P_res = new Dictionary<string,string>();
	private Dictionary<string,string> buttonImageUrl_3x2_L_res = new Dictionary<string,string>();
	private Dictionary<string,string> buttonImageUrl_3x2_P_res = new Dictionary<string,string>();
	private Dictionary<string,string> buttonImageUrl_4x3_L_res = new Dictionary<string,string>();
	private Dictionary<string,string> buttonImageUrl_4x3_P_res = new Dictionary<string,string>();
	private Dictionary<string,string> borderImageUrl_16x9_L_res = new Dictionary<string,string>();
	private Dictionary<string,string> borderImageUrl_16x9_P_res = new Dictionary<string,string>();
	private Dictionary<string,string> borderImageUrl_3x2_L_res = new Dictionary<string,string>();
	private Dictionary<string,string> borderImageUrl_3x2_P_res = new Dictionary<string,string>();
	private Dictionary<string,string> borderImageUrl_4x3_L_res = new Dictionary<string,string>();
	private Dictionary<string,string> borderImageUrl_4x3_P_res = new Dictionary<string,string>();

    /// <summary>
    /// Internal, so only code in the same assembly can build a PJApp. Every key is read by name and
    /// presence isn't checked, so a missing scalar ends up as whatever getString or getInt makes of
    /// the value the indexer returns.
    /// </summary>
    internal PJApp (IDictionary appObject)
    {
        appId 						=  PJUtility.getString (appObject ["appId"]);
        appName 						=  PJUtility.getString (appObject ["appName"]);
		backgroundAlpha 				=	PJUtility.getInt (appObject ["backgroundAlpha"]);
		backgroundCornerRadius 			=	PJUtility.getInt (appObject ["backgroundCornerRadius"]);
		backgroundColor 				= 	PJUtility.getString (appObject ["backgroundColor"]);
        backgroundImageUrl = PJUtility.getString(appObject["backgroundImageUrl"]);
		borderColor 					=	PJUtility.getString (appObject ["borderColor"]);
		borderImageUrl_16x9_L 			=	PJUtility.getString (appObject ["borderImageUrl_16x9_L"]);
		borderImageUrl_16x9_P 			=	PJUtility.getString (appObject ["borderImageUrl_16x9_P"]);
		borderImageUrl_3x2_L 			=	PJUtility.getString (appObject ["borderImageUrl_3x2_L"]);
		borderImageUrl_3x2_P 			=	PJUtility.getString (appObject ["borderImageUrl_3x2_P"]);
		borderImageUrl_4x3_L 			=	PJUtility.getString (appObject ["borderImageUrl_4x3_L"]);
		borderImageUrl_4x3_P 			=	PJUtility.getString (appObject ["borderImageUrl_4x3_P"]);
		// A single default image URL, read between the border and button URLs; it has no _res map.
		defaultImageUrl 				=	PJUtility.getString (appObject ["defaultImageUrl"]);
		buttonColor						=	PJUtility.getString (appObject ["buttonColor"]);
		fontColor						=	PJUtility.getString (appObject ["fontColor"]);
		borderWidth						=	PJUtility.getString (appObject ["borderWidth"]);
		buttonFontColor					=	PJUtility.getString (appObject ["buttonFontColor"]);
		buttonImageUrl_16x9_L			=	PJUtility.getString (appObject ["buttonImageUrl_16x9_L"]);
		buttonImageUrl_16x9_P			=	PJUtility.getString (appObject ["buttonImageUrl_16x9_P"]);
		buttonImageUrl_3x2_L			=	PJUtility.getString (appObject ["buttonImageUrl_3x2_L"]);
		buttonImageUrl_3x2_P			=	PJUtility.getString (appObject ["buttonImageUrl_3x2_P"]);
		buttonImageUrl_4x3_L			=	PJUtility.getString (appObject ["buttonImageUrl_4x3_L"]);
		buttonImageUrl_4x3_P			=	PJUtility.getString (appObject ["buttonImageUrl_4x3_P"]);
		buttonShadow					=	PJUtility.getString (appObject ["buttonShadow"]);
		closeButtonImageUrl				=	PJUtility.getString (appObject ["closeButtonImageUrl"]);
		closeButtonLocation				=	PJUtility.getInt (appObject ["closeButtonLocation"]);
		closeButtonOffsetX				=	PJUtility.getInt (appObject ["closeButtonOffsetX"]);
		closeButtonOffsetY				=	PJUtility.getInt (appObject ["closeButtonOffsetY"]);
		deviceId						=	PJUtility.getString (appObject ["deviceId"]);
		fontName						=	PJUtility.getString (appObject ["fontName"]);
		imageCornerRadius				=	PJUtility.getInt (appObject ["imageCornerRadius"]);
		maxPollsInARow					=	PJUtility.getInt (appObject ["maxPollsInARow"]);
		maxPollsPerDay					=	PJUtility.getInt (appObject ["maxPollsPerDay"]);
		maxPollsPerSession				=	PJUtility.getInt (appObject ["maxPollsPerSession"]);
		overlayAlpha					=	PJUtility.getInt (appObject ["overlayAlpha"]);
		rewardImageUrl					=	PJUtility.getString (appObject ["rewardImageUrl"]);
		sessionId						=	PJUtility.getString (appObject ["sessionId"]);
        userId                          =   PJUtility.getString(appObject["userId"]);
		customSoundUrl					=	PJUtility.getString (appObject ["customSoundUrl"]);
        customTapSoundUrl = PJUtility.getString(appObject["customTapSoundUrl"]);

		// Cast precondition: the value must be a Dictionary<string,object>. Another type throws
		// InvalidCastException; a null value casts to null and the foreach then throws
		// NullReferenceException, so the constructor fails and no PJApp is returned.
		foreach(KeyValuePair<string,object> entry in (Dictionary<string,object>)appObject ["buttonImageUrl_16x9_L_res"]) {
			string url = PJUtility.getString (entry.Value);
			// Add can't meet a duplicate here, because the target map starts empty and the source
			// keys come from one dictionary. Example: a source map {"a": x} becomes {"a":
			// getString(x)}.
			buttonImageUrl_16x9_L_res.Add(entry.Key,url);
     	}

		// The remaining eleven loops repeat the same copy for the other _res keys; their order
		// doesn't matter, since each writes only its own map.
		foreach(KeyValuePair<string,object> entry in (Dictionary<string,object>)appObject ["buttonImageUrl_16x9_P_res"]) {
			string url = PJUtility.getString (entry.Value);
			buttonImageUrl_16x9_P_res.Add(entry.Key,url);
     	}

		foreach(KeyValuePair<string,object> entry in (Dictionary<string,object>)appObject ["buttonImageUrl_4x3_L_res"]) {
			string url = PJUtility.getString (entry.Value);
			buttonImageUrl_4x3_L_res.Add(entry.Key,url);
     	}

		foreach(KeyValuePair<string,object> entry in (Dictionary<string,object>)appObject ["buttonImageUrl_4x3_P_res"]) {
			string url = PJUtility.getString (entry.Value);
			buttonImageUrl_4x3_P_res.Add(entry.Key,url);
     	}

		foreach(KeyValuePair<string,object> entry in (Dictionary<string,object>)appObject ["buttonImageUrl_3x2_L_res"]) {
			string url = PJUtility.getString (entry.Value);
			buttonImageUrl_3x2_L_res.Add(entry.Key,url);
     	}

		foreach(KeyValuePair<string,object> entry in (Dictionary<string,object>)appObject ["buttonImageUrl_3x2_P_res"]) {
			string url = PJUtility.getString (entry.Value);
			buttonImageUrl_3x2_P_res.Add(entry.Key,url);
     	}
 
		// Border maps, filled exactly the way the button maps above are.
		foreach(KeyValuePair<string,object> entry in (Dictionary<string,object>)appObject ["borderImageUrl_16x9_L_res"]) {
			string url = PJUtility.getString (entry.Value);
			borderImageUrl_16x9_L_res.Add(entry.Key,url);
     	}

		foreach(KeyValuePair<string,object> entry in (Dictionary<string,object>)appObject ["borderImageUrl_16x9_P_res"]) {
			string url = PJUtility.getString (entry.Value);
			borderImageUrl_16x9_P_res.Add(entry.Key,url);
     	}

		foreach(KeyValuePair<string,object> entry in (Dictionary<string,object>)appObject ["borderImageUrl_4x3_L_res"]) {
			string url = PJUtility.getString (entry.Value);
			borderImageUrl_4x3_L_res.Add(entry.Key,url);
     	}

		foreach(KeyValuePair<string,object> entry in (Dictionary<string,object>)appObject ["borderImageUrl_4x3_P_res"]) {
			string url = PJUtility.getString (entry.Value);
			borderImageUrl_4x3_P_res.Add(entry.Key,url);
     	}

		foreach(KeyValuePair<string,object> entry in (Dictionary<string,object>)appObject ["borderImageUrl_3x2_L_res"]) {
			string url = PJUtility.getString (entry.Value);
			borderImageUrl_3x2_L_res.Add(entry.Key,url);
     	}

		foreach(KeyValuePair<string,object> entry in (Dictionary<string,object>)appObject ["borderImageUrl_3x2_P_res"]) {
			string url = PJUtility.getString (entry.Value);
			borderImageUrl_3x2_P_res.Add(entry.Key,url);
     	}
		
    }

	/// <summary>
	/// Unlike the other properties, UserId isn't virtual, so a subclass can't override it.
	/// </summary>
	public string UserId {
		get {
			return userId;
		}
		set {
			userId = value;
		}
	}

    /// <summary>
    /// Plain accessors over the fields set in the constructor; setters only replace the stored
    /// value and apply no validation.
    /// </summary>
    public virtual string AppId {
		get { 
			return appId; 
		} 
		set { 
			appId = value; 
		} 
	}
					
	public virtual string AppName {
		get { 
			return appName; 
		} 
		set { 
			appName = value; 
		} 
	}
					
	/// <summary>
	/// Holds whatever integer getInt produced; no range is applied here, so for example 300 is kept
	/// as 300.
	/// </summary>
	public virtual int BackgroundAlpha {
		get { 
			return backgroundAlpha; 
		} 
		set { 
			backgroundAlpha = value; 
		} 
	}
	
					
	public virtual int BackgroundCornerRadius {
		get { 
			return backgroundCornerRadius; 
		} 
		set { 
			backgroundCornerRadius = value; 
		} 
	}
					
	public virtual string BackgroundColor {
		get { 
			return backgroundColor; 
		} 
		set { 
			backgroundColor = value; 
		} 
	}
					
	/// <summary>
	/// A single URL; unlike the border and button images it has no per-suffix variants.
	/// </summary>
	public virtual string BackgroundImageUrl {
		get { 
			return backgroundImageUrl; 
		} 
		set { 
			backgroundImageUrl = value; 
		} 
	}
					
	public virtual string BorderColor {
		get { 
			return borderColor; 
		} 
		set { 
			borderColor = value; 
		} 
	}
					
	/// <summary>
	/// The border and button URL properties map one-to-one onto the scalar URL fields, not onto the
	/// _res maps of similar names.
	/// </summary>
	public virtual string BorderImageUrl_16x9_L {
		get { 
			return borderImageUrl_16x9_L; 
		} 
		set { 
			borderImageUrl_16x9_L = value; 
		} 
	}
					
	public virtual string BorderImageUrl_16x9_P {
		get { 
			return borderImageUrl_16x9_P; 
		} 
		set { 
			borderImageUrl_16x9_P = value; 
		} 
	}
					
	/// <summary>
	/// Has a getter only, so after construction this value can be read but not replaced through the
	/// property.
	/// </summary>
	public virtual string BorderImageUrl_3x2_L {
		get { 
			return borderImageUrl_3x2_L; 
		}
	}
					
	public virtual string BorderImageUrl_3x2_P {
		get { 
			return borderImageUrl_3x2_P; 
		} 
		set { 
			borderImageUrl_3x2_P = value; 
		} 
	}
					
	public virtual string BorderImageUrl_4x3_L {
		get { 
			return borderImageUrl_4x3_L; 
		} 
		set { 
			borderImageUrl_4x3_L = value; 
		} 
	}
					
	public virtual string BorderImageUrl_4x3_P {
		get { 
			return borderImageUrl_4x3_P; 
		} 
		set { 
			borderImageUrl_4x3_P = value; 
		} 
	}
					
	public virtual string DefaultImageUrl {
		get { 
			return defaultImageUrl; 
		} 
		set { 
			defaultImageUrl = value; 
		} 
	}
					
	public virtual string ButtonColor {
		get { 
			return buttonColor; 
		} 
		set { 
			buttonColor = value; 
		} 
	}
					
	public virtual string FontColor {
		get { 
			return fontColor; 
		} 
		set { 
			fontColor = value; 
		} 
	}
					
	public virtual string BorderWidth {
		get { 
			return borderWidth; 
		} 
		set { 
			borderWidth = value; 
		} 
	}
					
	public virtual string ButtonFontColor {
		get { 
			return buttonFontColor; 
		} 
		set { 
			buttonFontColor = value; 
		} 
	}
					
	public virtual string ButtonImageUrl_16x9_L {
		get { 
			return buttonImageUrl_16x9_L; 
		} 
		set { 
			buttonImageUrl_16x9_L = value; 
		} 
	}
					
	public virtual string ButtonImageUrl_16x9_P {
		get { 
			return buttonImageUrl_16x9_P; 
		} 
		set { 
			buttonImageUrl_16x9_P = value; 
		} 
	}
					
	public virtual string ButtonImageUrl_3x2_L {
		get { 
			return buttonImageUrl_3x2_L; 
		} 
		set { 
			buttonImageUrl_3x2_L = value; 
		} 
	}
					
	public virtual string ButtonImageUrl_3x2_P {
		get { 
			return buttonImageUrl_3x2_P; 
		} 
		set { 
			buttonImageUrl_3x2_P = value; 
		} 
	}
					
	public virtual string ButtonImageUrl_4x3_L {
		get { 
			return buttonImageUrl_4x3_L; 
		} 
		set { 
			buttonImageUrl_4x3_L = value; 
		} 
	}
					
	public virtual string ButtonImageUrl_4x3_P {
		get { 
			return buttonImageUrl_4x3_P; 
		} 
		set { 
			buttonImageUrl_4x3_P = value; 
		} 
	}
					
	public virtual string ButtonShadow {
		get { 
			return buttonShadow; 
		} 
		set { 
			buttonShadow = value; 
		} 
	}
					
	/// <summary>
	/// Also getter-only, like BorderImageUrl_3x2_L.
	/// </summary>
	public virtual string CloseButtonImageUrl {
		get { 
			return closeButtonImageUrl; 
		} 
	}
					
	/// <summary>
	/// The close-button location and its X and Y offsets are stored as ints; this class gives no
	/// meaning to particular values.
	/// </summary>
	public virtual int CloseButtonLocation {
		get { 
			return closeButtonLocation; 
		} 
		set { 
			closeButtonLocation = value; 
		} 
	}
					
	public virtual int CloseButtonOffsetX {
		get { 
			return closeButtonOffsetX; 
		} 
		set { 
			closeButtonOffsetX = value; 
		} 
	}
					
	public virtual int CloseButtonOffsetY {
		get { 
			return closeButtonOffsetY; 
		} 
		set { 
			closeButtonOffsetY = value; 
		} 
	}
					
	public virtual string DeviceId {
		get { 
			return deviceId; 
		} 
		set { 
			deviceId = value; 
		} 
	}
					
	public virtual string FontName {
		get { 
			return fontName; 
		} 
		set { 
			fontName = value; 
		} 
	}
					
	public virtual int ImageCornerRadius {
		get { 
			return imageCornerRadius; 
		} 
		set { 
			imageCornerRadius = value; 
		} 
	}
					
	/// <summary>
	/// Poll limits have setters, so a caller can change them at run time; nothing in this class
	/// compares them with counts.
	/// </summary>
	public virtual int MaxPollsInARow {
		get { 
			return maxPollsInARow; 
		} 
		set { 
			maxPollsInARow = value; 
		} 
	}
					
	public virtual int MaxPollsPerDay {
		get { 
			return maxPollsPerDay; 
		} 
		set { 
			maxPollsPerDay = value; 
		} 
	}
					
	public virtual int MaxPollsPerSession {
		get { 
			return maxPollsPerSession; 
		} 
		set { 
			maxPollsPerSession = value; 
		} 
	}
					
	/// <summary>
	/// Like BackgroundAlpha, kept as the integer getInt returned, with no clamping.
	/// </summary>
	public virtual int OverlayAlpha {
		get { 
			return overlayAlpha; 
		} 
		set { 
			overlayAlpha = value; 
		} 
	}
					
	public virtual string RewardImageUrl {
		get { 
			return rewardImageUrl; 
		} 
		set { 
			rewardImageUrl = value; 
		} 
	}
					
	/// <summary>
	/// SessionId, DeviceId and UserId are stored as strings exactly as getString returned them.
	/// </summary>
	public virtual string SessionId {
		get { 
			return sessionId; 
		} 
		set { 
			sessionId = value; 
		} 
	}
					
	/// <summary>
	/// Sound URLs are only stored; nothing in this class loads them.
	/// </summary>
	public virtual string CustomSoundUrl {
		get { 
			return customSoundUrl; 
		} 
		set { 
			customSoundUrl = value; 
		} 
	}
    public virtual string CustomTapSoundUrl {
		get { 
			return customTapSoundUrl; 
		} 
		set { 
			customTapSoundUrl = value; 
		} 
	}

	
	/// <summary>
	/// Each _res getter returns the object's own dictionary, not a copy, so a caller that adds or
	/// removes entries changes this PJApp's state.
	/// </summary>
	public virtual Dictionary<string,string> ButtonImageUrl_16x9_L_res {
		get { 
			return buttonImageUrl_16x9_L_res; 
		} 
		// The setter swaps in a new dictionary reference; a null value is accepted and later
		// readers would get null.
		set { 
			buttonImageUrl_16x9_L_res = value; 
		} 
	}
	
					
	/// <summary>
	/// The _4x3 and _3x2 button-map properties follow the same pattern as
	/// ButtonImageUrl_16x9_L_res.
	/// </summary>
	public virtual Dictionary<string,string> ButtonImageUrl_4x3_L_res {
		get { 
			return buttonImageUrl_4x3_L_res; 
		} 
		set { 
			buttonImageUrl_4x3_L_res = value; 
		} 
	}
					
	public virtual Dictionary<string,string> ButtonImageUrl_3x2_L_res {
		get { 
			return buttonImageUrl_3x2_L_res; 
		} 
		set { 
			buttonImageUrl_3x2_L_res = value; 
		} 
	}
					
	public virtual Dictionary<string,string> ButtonImageUrl_16x9_P_res {
		get { 
			return buttonImageUrl_16x9_P_res; 
		} 
		set { 
			buttonImageUrl_16x9_P_res = value; 
		} 
	}
					
	public virtual Dictionary<string,string> ButtonImageUrl_4x3_P_res {
		get { 
			return buttonImageUrl_4x3_P_res; 
		} 
		set { 
			buttonImageUrl_4x3_P_res = value; 
		} 
	}
					
	public virtual Dictionary<string,string> ButtonImageUrl_3x2_P_res {
		get { 
			return buttonImageUrl_3x2_P_res; 
		} 
		set { 
			buttonImageUrl_3x2_P_res = value; 
		} 
	}
					
	/// <summary>
	/// Border-map properties expose the dictionaries filled by the border loops, with the same
	/// shared-reference and replace-by-setter behaviour.
	/// </summary>
	public virtual Dictionary<string,string> BorderImageUrl_16x9_L_res {
		get { 
			return borderImageUrl_16x9_L_res; 
		} 
		set { 
			borderImageUrl_16x9_L_res = value; 
		} 
	}
					
	public virtual Dictionary<string,string> BorderImageUrl_4x3_L_res {
		get { 
			return borderImageUrl_4x3_L_res; 
		} 
		set { 
			borderImageUrl_4x3_L_res = value; 
		} 
	}
					
	public virtual Dictionary<string,string> BorderImageUrl_3x2_L_res {
		get { 
			return borderImageUrl_3x2_L_res; 
		} 
		set { 
			borderImageUrl_3x2_L_res = value; 
		} 
	}
					
	public virtual Dictionary<string,string> BorderImageUrl_16x9_P_res {
		get { 
			return borderImageUrl_16x9_P_res; 
		} 
		set { 
			borderImageUrl_16x9_P_res = value; 
		} 
	}
					
	public virtual Dictionary<string,string> BorderImageUrl_4x3_P_res {
		get { 
			return borderImageUrl_4x3_P_res; 
		} 
		set { 
			borderImageUrl_4x3_P_res = value; 
		} 
	}
					
	/// <summary>
	/// Last of the twelve map properties; together they cover all six suffixes for both button and
	/// border maps.
	/// </summary>
	public virtual Dictionary<string,string> BorderImageUrl_3x2_P_res {
		get { 
			return borderImageUrl_3x2_P_res; 
		} 
		set { 
			borderImageUrl_3x2_P_res = value; 
		} 
	}

}
