/*
 * Tween value that copies each interpolated value into the UISlider on the same object.
 */
using UnityEngine;

[AddComponentMenu("NGUIExtensions/Tweening/Slider Value")]
public class TweenSliderValue : TweenValue
{	
	private UISlider mSlider;
	public UISlider cachedSlider 
	{
		get 
		{
			if(mSlider == null) 
			{
				// The slider is looked up on first use and cached; the lookup repeats while none
				// is found.
				mSlider = GetComponent<UISlider>();
			}
			return mSlider;
		}
	}
	
	public override float value 
	{ 
		get 
		{ 
			return base.value;
		} 
		set 
		{ 
			base.value=value;
			cachedSlider.value=value;
		} 
	}
	
	public static TweenSliderValue Begin (GameObject go, float duration, float to) 
	{		
		TweenSliderValue comp = UITweener.Begin< TweenSliderValue>(go,duration);		
		comp.from = comp.value;
		comp.to = to;
		return comp;
	}
}
