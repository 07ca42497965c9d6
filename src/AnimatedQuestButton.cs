/*
 * Mirrors animated and showing flags into Animator bools, turns animation on at Start, and turns
 * it off through StopAnimation.
 */
using UnityEngine;

[RequireComponent (typeof(Animator))]
public class AnimatedQuestButton : MonoBehaviour 
{
	public UILabel LabelQuestState;
	public UIButton Button;
	public GameObject TimeImageIndicator;
	
	public static string ANIMATED = "animated";
	private bool _animated = false; 
	public bool Animated
	{
		get{ return _animated; }
		set
		{
			// The Animator is written only once initialized, but the flag is stored regardless, so
			// the getter can be ahead of the Animator.
			if(_animator != null && _animator.isInitialized)
				_animator.SetBool(ANIMATED, value);
			_animated = value;
		}
	}
	
	public static string SHOWING = "showing";
	private bool _showing = false;
	public bool Showing
	{
		get { return _showing; }
		set
		{
			if(_animator != null && _animator.isInitialized)
				_animator.SetBool(SHOWING, value);
			_showing = value;
			// Showing the button also turns its animation back on.
			if(_showing == true)
				Animated = true;
		}
	}
	
	private Animator _mAnimator = null;
	private Animator _animator { get
		{
			if(_mAnimator == null)
			{
				_mAnimator = GetComponent<Animator>();
			}
			return _mAnimator;
		} }

	public void Start()
	{
		Animated = true;
	}
	
	public void StopAnimation()
	{
		Animated = false;
	}
}
