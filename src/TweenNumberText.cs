/*
 * Tween value that writes its interpolated number as whole-number text into the UILabel on the
 * same object.
 */
using UnityEngine;

[AddComponentMenu("NGUIExtensions/Tweening/Number Text")]
public class TweenNumberText : TweenValue
{ 

	private UILabel mLabel ;
	public UILabel cachedLabel {
		get {
			if(mLabel == null) 
			{
				mLabel = GetComponent<UILabel>();
			}
			return mLabel;
		}
	}
	
	public override float value { 
		get { 
			return base.value;	
		} 
		set { 
			base.value=value;
			cachedLabel.text = ToNumber(value);
		} 
	}

	private string ToNumber(float value) 
	{
		// The cast truncates toward zero, so 9.9 shows "9".
		int t=(int)value;
		return t.ToString();
	}
	
	public static TweenNumberText Begin (GameObject go, float duration, float to) 
	{		
		TweenNumberText comp = UITweener.Begin< TweenNumberText>(go,duration);		
		comp.from = comp.value;
		comp.to = to;
		return comp;
	}
}
