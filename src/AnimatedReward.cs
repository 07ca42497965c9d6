/*
 * Shows a signed reward amount on one of four labels and fires the matching Animator trigger,
 * keeping a single pending callback that Callback invokes.
 */
using UnityEngine;

public class AnimatedReward : MonoBehaviour 
{
	public UILabel CoinsLabel = null;
	public UILabel XpLabel = null;
	public UILabel TipsLabel = null;
	public UILabel GemsLabel = null;
	
	public Animator Animator = null;
	
	private const string SHOW_COINS = "show_coins";
	private const string SHOW_XP = "show_xp";
	private const string SHOW_TIPS = "show_tips";
	private const string SHOW_GEMS = "show_gems";
	
	/// <summary>
	/// Each Show call replaces this, so only the most recent callback runs when Callback is
	/// invoked.
	/// </summary>
	private System.Action _callback = null;
	
	public void ShowMoneyAnimation(int amount, string currency, System.Action callback = null)
	{
		_callback = callback;
		// The format always prints a sign: 5 with currency coins gives +5 coins, -3 gives -3
		// coins, and 0 gives +0 coins, because zero uses the first section.
		CoinsLabel.text = string.Format("{0:+0;-0} {1}", amount, currency);
		Animator.SetTrigger(SHOW_COINS);
	}
	
	public void ShowGemAnimation(int amount, string currency, System.Action callback = null)
	{
		_callback = callback;
		GemsLabel.text = string.Format("{0:+0;-0} {1}", amount, currency);
		Animator.SetTrigger(SHOW_GEMS);
	}
	
	public void ShowExpAnimation(int amount, System.Action callback = null)
	{
		_callback = callback;
		XpLabel.text = string.Format("{0:+0;-0} {1}", amount, "exp");
		Animator.SetTrigger(SHOW_XP);
	}
	
	public void ShowTipsAnimation(int amount, System.Action callback = null)
	{
		_callback = callback;
		TipsLabel.text = string.Format("{0:+0;-0} {1}", amount, "tips");
		Animator.SetTrigger(SHOW_TIPS);
	}
	
	public void Callback()
	{
		if(_callback != null)
			_callback();
	}
}
