/*
 * Drives a slot's Animator from its SlotState. Each assignment fires the trigger for that state,
 * and the ready state also plays a sound through the game controller. Before a trigger is set,
 * every other state trigger is reset, so an unconsumed trigger from an earlier state cannot fire a
 * different transition later. Attach moves a given object to the slot's position.
 */
using UnityEngine;

[RequireComponent (typeof(Animator))]
public class AnimatedSlot : MonoBehaviour 
{
	public UIButton Button = null;
	
	public UnityEngine.GameObject ReadyObject;
	public UnityEngine.GameObject LockedObject;
	public UnityEngine.GameObject StockingObject;
	
	public UserDataService UserDataService { get; set; }
	public void Attach(GameObject go)
	{
		go.transform.position = transform.position;
	}
	
	public UITexture ItemTexture = null;
	public UILabel TimeLabel = null;
	public UILabel UnlockCostLabel = null;
	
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
	
	private const string IS_EMPTY = "is_empty";
	private const string REQUIRES_PURCHASING = "requires_purchasing";
	private const string IS_FILLED = "is_filled";
	private const string IS_READY = "is_ready";
	private const string IS_STOCKING = "is_stocking";
	
	private SlotState _SlotState = SlotState.RequiresPurchasing;
	public SlotState SlotState
	{
		get { return _SlotState; }
		
		set 
		{
			// There is no unchanged-value check here, so assigning the same state again fires its
			// trigger again and replays the ready sound.
			_SlotState = value;
			switch(_SlotState)
			{
			case SlotState.RequiresPurchasing:
				SetTrigger(REQUIRES_PURCHASING);
				break;
			case SlotState.Empty:
				SetTrigger(IS_EMPTY);
				break;
			case SlotState.IsFilled:
				SetTrigger(IS_FILLED);
				break;
			case SlotState.IsReady:
				SetTrigger(IS_READY);
				PlaySlotOrderReadySoundEffect();
				break;
			case SlotState.IsStocking:
				SetTrigger(IS_STOCKING);
				break;
			}
		}
	}
	
	/// <summary>
	/// For example, setting is_ready resets the empty, purchasing, filled and stocking triggers and
	/// then sets is_ready.
	/// </summary>
	private void SetTrigger(string triggerName)
	{
		if(triggerName != IS_EMPTY)
		{
			_animator.ResetTrigger(IS_EMPTY);
		}
		if(triggerName != REQUIRES_PURCHASING)
		{
			_animator.ResetTrigger(REQUIRES_PURCHASING);
		}
		if(triggerName != IS_FILLED)
		{
			_animator.ResetTrigger(IS_FILLED);
		}
		if(triggerName != IS_READY)
		{
			_animator.ResetTrigger(IS_READY);
		}
		if(triggerName != IS_STOCKING)
		{
			_animator.ResetTrigger(IS_STOCKING);
		}
		
		_animator.SetTrigger(triggerName);
	}
	
	public void PlaySlotOrderReadySoundEffect()
	{
		GameController.Instance.SoundService.PlaySoundEffect("SlotOrderReady", false);
	}
}
