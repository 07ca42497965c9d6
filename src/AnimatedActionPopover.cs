/*
 * Drives a popover's Animator from either a furniture or a character popover state. Each setter
 * ignores a repeated value, stores the new one and fires the matching trigger. The two states are
 * stored separately but share one Animator, so setting one leaves the other's stored value
 * unchanged.
 */
using UnityEngine;

public class AnimatedActionPopover : MonoBehaviour 
{
	public Animator Animator;
	public UIButton CoinButton;
	public UIButton CleanUpButton;
	public UIButton SoldOutButton;
	
	private const string WAITING = "waiting";
	private const string NONE = "none";
	
	private const string COIN_APPEAR = "coin_appear";
	private const string CLEANUP_APPEAR = "cleanup_appear";
	private const string SOLDOUT_APPEAR = "soldout_appear";
	
	private FurnitureViewModel.PopoverState _state;
	public FurnitureViewModel.PopoverState State
	{
		get { return _state; }
		set
		{
			// Returning early on an unchanged value keeps the same trigger from being queued again
			// on every assignment.
			if(_state == value)
				return;
			
			_state = value;
			switch(value)
			{
			case FurnitureViewModel.PopoverState.None:
				Animator.SetTrigger(NONE);
				break;
			case FurnitureViewModel.PopoverState.Coin:
				Animator.SetTrigger(COIN_APPEAR);
				break;
			case FurnitureViewModel.PopoverState.CleanUp:
				Animator.SetTrigger(CLEANUP_APPEAR);
				break;
			case FurnitureViewModel.PopoverState.Waiting:
				Animator.SetTrigger(WAITING);
				break;
			case FurnitureViewModel.PopoverState.SoldOut:
				Animator.SetTrigger(SOLDOUT_APPEAR);
				break;
			}
		}
	}

	private CharacterViewModel.PopoverState _stateCharacter;
	public CharacterViewModel.PopoverState StateCharacter
	{
		get { return _stateCharacter; }
		set
		{
			if(_stateCharacter == value)
				return;
			
			_stateCharacter = value;
			switch(value)
			{
			case CharacterViewModel.PopoverState.None:
				Animator.SetTrigger(NONE);
				break;
			case CharacterViewModel.PopoverState.Assist:
				// Assist and Advice both reuse the cleanup appear trigger, so they play the same
				// animation.
				Animator.SetTrigger(CLEANUP_APPEAR);
				break;
			case CharacterViewModel.PopoverState.Advice:
				Animator.SetTrigger(CLEANUP_APPEAR);
				break;
			case CharacterViewModel.PopoverState.Waiting:
				Animator.SetTrigger(WAITING);
				break;
			}
		}
	}
}
