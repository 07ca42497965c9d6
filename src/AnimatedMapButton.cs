/*
 * Forwards a ready count to the Animator's ready_count integer parameter.
 */
using UnityEngine;

[RequireComponent (typeof(Animator))]
public class AnimatedMapButton : MonoBehaviour 
{
	private Animator _mAnimator = null;
	private Animator _animator
	{
		get 
		{
			if(_mAnimator == null)
			{
				_mAnimator = GetComponent<Animator>();
			}
			return _mAnimator;
		}
	}
	
	private const string READY_COUNT = "ready_count";
	private int _readyCount = 0;
	public int ReadyCount
	{
		get{ return _readyCount; }
		set
		{
			// While the object is inactive in the hierarchy the value is dropped, and neither the
			// Animator nor the stored count changes.
			if(!_animator.gameObject.activeInHierarchy)
				return;
			
			_animator.SetInteger(READY_COUNT, value);
			_readyCount = value;
		}
	}
}
