/*
 * Base float tween: OnUpdate blends from and to linearly by factor and assigns value, whose setter
 * subclasses override.
 */
using UnityEngine;

public abstract class TweenValue : UITweener 
{	
	public float from;
	protected float m_value;
	public float to = 1;
	
	public virtual float value { 
		get { 
			return m_value;	
		} 
		set { 
			m_value=value;
		} 
	}
	
	protected override void OnUpdate (float factor, bool isFinished) 
	{
		value = from * (1f - factor) + to * factor;	
	}
}
