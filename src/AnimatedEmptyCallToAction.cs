/*
 * Mirrors two boolean properties into the showing and active Animator parameters, writing only on
 * change, and sets active at Start.
 */
using UnityEngine;

[RequireComponent (typeof(Animator))]
public class AnimatedEmptyCallToAction : MonoBehaviour 
{
	private Animator _mAnimator = null;
	private Animator _animator
	{
		get 
		{
			// The Animator is fetched on first use, so the setters also work if called before
			// Start.
			if(_mAnimator == null)
			{
				_mAnimator = GetComponent<Animator>();
			}
			return _mAnimator;
		}
	}
	
	private const string SHOWING = "showing";
	private bool _showing = false;
	public bool Showing
	{
		get{ return _showing; }
		set
		{
			if(_showing == value)
				return;
			
			_showing = value;
			_animator.SetBool(SHOWING, value);
		}
	}

	private const string ACTIVE = "active";
	private bool _active = false;
	public bool Active
	{
		get { return _active; }
		set
		{
			if(_active == value)
				return;
			
			_active = value;
			_animator.SetBool(ACTIVE, value);
		}
	}
	
	public void Start()
	{
		Active = true;
	}
	
}
