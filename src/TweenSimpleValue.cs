using UnityEngine;

[AddComponentMenu("NGUIExtensions/Tweening/Simple Value")]
public class TweenSimpleValue : TweenValue
{	
	
	/// <summary>
	/// Simplest concrete tween: it only interpolates a float that callers read from value.
	/// </summary>
	public static TweenSimpleValue Begin (GameObject go, float duration, float to) 
	{		
		TweenSimpleValue comp = UITweener.Begin< TweenSimpleValue>(go,duration);		
		comp.from = comp.value;
		comp.to = to;
		return comp;
	}
}
