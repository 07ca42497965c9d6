/*
 * Shows and hides a target object with a DOTween scale animation when a button is clicked, keeping
 * the on and off sprites in step with the state. Start applies the initial state instantly. Switch
 * kills any running tween on the target, then either activates the target and scales it up from
 * zero, or scales it down to zero and deactivates it once the tween completes. The tween's id is
 * the target object, which is how IsInTransition and Switch find it.
 */
using UnityEngine;
using DG.Tweening;

//allow target game object to handle button behaviour
[RequireComponent (typeof(UIButton))]
public class AnimatedSwitchButton : MonoBehaviour
{
	public UIButton _TargetButton;

	/// <summary>
	/// Object to animate using button settings
	/// </summary>
	public GameObject TargetSwitchObject;	

	/// <summary>
	/// show when on state
	/// </summary>
	public UISprite OnSprite;

	/// <summary>
	/// show when off state
	/// </summary>
	public UISprite OffSprite;

	/// <summary>
	/// Animation Duration of button
	/// </summary>
	public float Duration = 0.3f;
	
	public enum SwitchButtonState
	{
		On,
		Off
	}

	/// <summary>
	/// On Off State of button
	/// </summary>
	public SwitchButtonState State = SwitchButtonState.Off;
	public bool CanToggleOff = true;

	void Start ()
	{
		// The click handler is registered only when no button was assigned in the inspector, so an
		// assigned button gets no listener here.
		if(_TargetButton == null)
		{
			_TargetButton = GetComponent<UIButton>();
			UIEventListener.Get(_TargetButton.gameObject).onClick += OnButtonClicked;
		}

		TargetSwitchObject.transform.localScale = State == SwitchButtonState.Off? Vector3.zero : Vector3.one;
		TargetSwitchObject.SetActive(State == SwitchButtonState.On);

		if(OnSprite != null)
		{
			OnSprite.gameObject.SetActive(State == SwitchButtonState.On);
		}

		if(OffSprite != null)
		{
			OffSprite.gameObject.SetActive(State == SwitchButtonState.Off);
		}
	}

	void Update ()
	{
	}

	public bool IsInTransition
	{
		get
		{
			return DOTween.IsTweening(TargetSwitchObject);
		}
	}

	void OnButtonClicked(GameObject go)
	{
		// The choice depends on whether the target is active, not on State, so a target hidden
		// elsewhere is switched on.
		if(TargetSwitchObject.activeSelf == false)
		{
			Switch(SwitchButtonState.On);
		}
		else
		{
			if(CanToggleOff)
			{
				Switch(SwitchButtonState.Off);
			}
		}
	}

	public void Switch(SwitchButtonState state)
	{
		if(DOTween.IsTweening(TargetSwitchObject))
		{
			// Killing without completing skips the OnComplete below, so a target caught mid-shrink
			// stays active until a later tween finishes.
			DOTween.Kill(TargetSwitchObject, false);
		}

		State = state;

		if(OnSprite != null)
		{
			OnSprite.gameObject.SetActive(state == SwitchButtonState.On);
		}
		
		if(OffSprite != null)
		{
			OffSprite.gameObject.SetActive(state == SwitchButtonState.Off);
		}

		float scaleTo =  0f;
		if(state == SwitchButtonState.On)
		{
			TargetSwitchObject.SetActive(true);
			TargetSwitchObject.transform.localScale = Vector3.zero;
			scaleTo = 1f;
		}
		TargetSwitchObject.transform.DOScale(scaleTo, Duration)
			.OnComplete(() => {
				if(scaleTo == 0f)
				{
					TargetSwitchObject.SetActive(false);
				}
			})
			.SetId(TargetSwitchObject);
	}
}
