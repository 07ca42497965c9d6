using UnityEngine;
using System.ComponentModel;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;

/// <summary>
/// Controller for the action button prefab
/// </summary>
public class FurnitureActionPopover : BaseView<FurnitureViewModel>
{
	/// <summary>
	/// The game object which will bind the Actions Button to its 2D location in the 3D world
	/// </summary>
	public UIFollow Follow;

	public AnimatedActionPopover AnimatedActionPopover;

	public AnimatedReward AnimatedReward;

	/// <summary>
	/// The is normal mode game object.
	/// </summary>
	public GameObject IsNormalMode;

	/// <summary>
	/// The sold out texture.
	/// </summary>
	public UITexture SoldOutTexture;

	protected override void Awake()
	{
		base.Awake();
		// Bindings are deferred until a view model exists, since the subscriptions read
		// ViewModel.Parent and ViewModel.FurnitureNew directly.
		this.DelayBind(() =>
			{
				var set = this.CreateBindingSet<FurnitureActionPopover, FurnitureViewModel>();
				// Both subscriptions feed one handler, so the bubble is re-evaluated whenever
				// either the normal-action flag or the attachment changes; the visible state
				// always needs both values.
				AddDisposable(this.ViewModel.Parent.WeakSubscribe<bool>(() => this.ViewModel.Parent.CanDoNormalAction, ShowHideActionPopover));
				AddDisposable(this.ViewModel.FurnitureNew.WeakSubscribe<int>(() => this.ViewModel.FurnitureNew.AttachmentId, ShowHideActionPopover));
				set.Bind(this.AnimatedActionPopover).For(btn => btn.State).To(vm => vm.State);
				set.Bind(AnimatedActionPopover.CoinButton).To(vm => vm.ActionCommand);
				set.Bind(AnimatedActionPopover.CleanUpButton).To(vm => vm.ActionCommand);
				set.Bind(AnimatedActionPopover.SoldOutButton).To(vm => vm.ActionCommand);
				set.Bind(SoldOutTexture).To(vm => vm.SoldOutThumbnail);
				set.Apply();
				AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowRewardRequest, ShowRewardAnimation));
			});
	}

	void ShowHideActionPopover(object sender, PropertyChangedEventArgs e)
	{
		// Guards against a notification arriving before the view model or its Parent and
		// FurnitureNew are set, or after they are cleared.
		if (ViewModel != null && ViewModel.Parent != null && ViewModel.FurnitureNew != null)
		{
			// Shown only when normal actions are allowed and the furniture has no attachment
			// (AttachmentId 0); any nonzero attachment hides it even in normal mode.
			IsNormalMode.gameObject.SetActive(ViewModel.Parent.CanDoNormalAction && ViewModel.FurnitureNew.AttachmentId == 0);
		}
	}

	void ShowRewardAnimation(object sender, PropertyChangedEventArgs e)
	{
		UserDataService.Reward reward = ViewModel.ShowRewardRequest;
		// Coin gain, coin cost and gem cost are exclusive: only the first positive one animates,
		// so a reward with both coin gain and gem cost shows only the coins.
		if (reward.TotalCoinGain > 0)
		{
			ShowCoinsAnimation(reward.TotalCoinGain, reward.IsBonus);
		}
		else if (reward.TotalCoinCost > 0)
		{
			// Costs are negated before display, e.g. a TotalCoinCost of 30 animates as -30.
			ShowCoinsAnimation(-reward.TotalCoinCost);
		}
		else if (reward.TotalGemCost > 0)
		{
			ShowGemAnimation(-reward.TotalGemCost);
		}

		// Experience is checked separately, so it plays alongside whichever currency animation
		// ran.
		if (reward.TotalXpGain > 0)
		{
			ShowXpAnimation(reward.TotalXpGain);
		}
	}

	public void ShowGemAnimation(int amount, bool isBonus = false, System.Action callback = null)
	{
		// The bonus flag only changes the currency key passed to AnimatedReward.
		ShowMoneyAnimation(amount, isBonus ? "gems bonus" : "gems", callback);
	}

	public void ShowCoinsAnimation(int amount, bool isBonus = false, System.Action callback = null)
	{
		ShowMoneyAnimation(amount, isBonus ? "cash bonus" : "cash", callback);
	}

	void ShowMoneyAnimation(int amount, string currency, System.Action callback = null)
	{
		AnimatedReward.ShowMoneyAnimation(amount, currency, callback);
	}

	public void ShowXpAnimation(int amount, System.Action callback = null)
	{
		AnimatedReward.ShowExpAnimation(amount, callback);
	}

	public void ShowTipsAnimation(int amount, System.Action callback = null)
	{
		AnimatedReward.ShowTipsAnimation(amount, callback);
	}

	/// <summary>
	/// Handler for the testing xp animation in editor.
	/// </summary>
	[ContextMenu("Test Xp Animation")]
	void TestXpAnimation()
	{
		ShowXpAnimation(1000);
	}

	/// <summary>
	/// Handler for testing the coins animation in editor.
	/// </summary>
	[ContextMenu("Test Coins Animation")]
	void TestCoinsAnimation()
	{
		ShowCoinsAnimation(1000);
	}

	/// <summary>
	/// Handler for testing all AI buy animation in editor.
	/// </summary>
	[ContextMenu("Test AI Buy Animations")]
	void TestAIBuyAnimations()
	{
		ShowCoinsAnimation(1000);
		ShowXpAnimation(1000);
	}

	/// <summary>
	/// Handler for testing the tips animations in editor.
	/// </summary>
	[ContextMenu("Test Tips Animations")]
	void TestTipsAnimations()
	{
		ShowCoinsAnimation(50);
		ShowTipsAnimation(25);
	}
}
