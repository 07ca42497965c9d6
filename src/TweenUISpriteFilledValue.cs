/*
 * Tween value that drives the fill amount of the UISprite on the same object, so tweening from 0
 * to 1 fills the sprite.
 */
using UnityEngine;

[AddComponentMenu("NGUIExtensions/Tweening/UISprite Fill")]
public class TweenUISpriteFilledValue : TweenValue
{	
	private UISprite mSprite;
	public UISprite cachedSprite 
	{
		get 
		{
			if(mSprite == null) 
			{
				mSprite = GetComponent<UISprite>();
			}
			return mSprite;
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
			// The value is stored in the base class first and then passed to the sprite as is;
			// nothing here clamps it.
			base.value=value;
			cachedSprite.fillAmount=value;
		} 
	}
	
	public static TweenUISpriteFilledValue Begin (GameObject go, float duration, float to) 
	{		
		TweenUISpriteFilledValue comp = UITweener.Begin< TweenUISpriteFilledValue>(go,duration);		
		comp.from = comp.value;
		comp.to = to;
		return comp;
	}
}
