/*
 * Tween value that shows its value as a number of seconds in hh:mm:ss form on the UILabel of the
 * same object.
 */
using System;
using UnityEngine;

[AddComponentMenu("NGUIExtensions/Tweening/Timer Text")]
public class TweenTimerText : TweenValue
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
			cachedLabel.text = ToTimer(value);
		} 
	}

	private string ToTimer(float sec) 
	{
		// hours = more than 1 hour
		// minutes = more than 1 minute
		// seconds
		int s=(int)System.Math.Ceiling(sec);


		// Seconds are rounded up first, so 3661.2 becomes 3662 and shows "01:01:02"; hours never
		// wrap, so values past 99 hours print more digits.
		int m=s/60;
		s=s%60;

		int h=m/60;
		m=m%60;

		return string.Format("{0:00}:{1:00}:{2:00}",h,m,s);
	}

	public static TweenTimerText Begin (GameObject go, float duration, float to) 
	{		
		TweenTimerText comp = UITweener.Begin< TweenTimerText>(go,duration);		
		comp.from = comp.value;
		comp.to = to;
		return comp;
	}
}
