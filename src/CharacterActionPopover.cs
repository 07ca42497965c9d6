/*
 * Shows a world-overlay popover for one character and keeps it in step with a CharacterViewModel.
 * Once the view model is bound, property subscriptions route changes to handlers. The parent's
 * CanDoNormalAction or the character's CharacterId toggles the normal-mode object and sets the
 * character's leave and enter flags. A reward request plays coin, gem and XP animations, a text
 * request fires an animator trigger, and a content update refreshes the occasion label and
 * background color. The public Show* methods only pick a currency label and pass the call on to
 * AnimatedReward.
 */
using SellaZo.Services;
using UnityEngine;
using Cirrious.MvvmCross.Binding.BindingContext;
using System.Linq;
using System;
using System.ComponentModel;
using Cirrious.CrossCore.WeakSubscription;

public class CharacterActionPopover : BaseView<CharacterViewModel>
{
    public UIFollow Follow;

    public AnimatedActionPopover AnimatedActionPopover;

    public AnimatedReward AnimatedReward;

    public GameObject IsNormalMode;
    public GameObject CleanUpButton;
    public UITexture AssistIcon;
    public UISprite IconBg;
    public UILabel TextLabel;
    public Animator Animator;
    private const string SHOW_TEXT = "show_text";

    protected override void Awake()
    {
        base.Awake();
        // Everything inside reads ViewModel and its Parent and Character, so it is deferred
        // through DelayBind instead of running directly in Awake.
        this.DelayBind(() =>
        {
            var set = this.CreateBindingSet<CharacterActionPopover, CharacterViewModel>();
            // Both the permission flag and the character id feed the same handler, so switching to
            // another character also re-evaluates normal mode.
            AddDisposable(ViewModel.Parent.WeakSubscribe(() => ViewModel.Parent.CanDoNormalAction, ShowHideActionPopover));
            AddDisposable(this.ViewModel.Character.WeakSubscribe(() => ViewModel.Character.CharacterId, ShowHideActionPopover));
            //bind the Character to the AnimatedActionPopover
            set.Bind(this.AnimatedActionPopover).For(x => x.StateCharacter).To(vm => vm.State);
            set.Bind(this.AnimatedActionPopover.CleanUpButton).To(vm => vm.ActionCommand);
            set.Bind(this.AssistIcon).To(vm => vm.AssistIconName);

            set.Apply();
            // Each subscription is handed to AddDisposable, the same way as the two above.
            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowRewardRequest, ShowRewardAnimation));
            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowText, ShowTextAnimation));
            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.UpdateContent, UpdateContent));
            // Both handlers ignore sender and args, so calling them with nulls applies the current
            // state once before any property changes.
            ShowHideActionPopover(null, null);
            UpdateContent(null, null);
        });
    }

    /// <summary>
    /// Shows IsNormalMode only while the parent allows normal actions, and always writes
    /// OnNormalLeave and OnNormalEnterAgain as opposites: CanDoNormalAction false gives leave true
    /// and enterAgain false.
    /// </summary>
    private void ShowHideActionPopover(object sender, PropertyChangedEventArgs e)
    {
        if (ViewModel != null && ViewModel.Parent != null && ViewModel.Character != null)
        {
            IsNormalMode.gameObject.SetActive(ViewModel.Parent.CanDoNormalAction);
        }

        if(!ViewModel.Parent.CanDoNormalAction)
        {
            ViewModel.Character.OnNormalLeave = true;
            ViewModel.Character.OnNormalEnterAgain = false;
        }
        else
        {
            ViewModel.Character.OnNormalLeave = false;
            ViewModel.Character.OnNormalEnterAgain = true;
        }

    }

    /// <summary>
    /// Coins and gems each play at most one animation, with a gain taking precedence over a cost; a
    /// cost is shown negated, so TotalCoinCost 30 with no coin gain plays -30. XP only animates on
    /// a gain, and the bonus flag is passed only for coin gains.
    /// </summary>
    private void ShowRewardAnimation(object sender, PropertyChangedEventArgs e)
    {
        var reward = ViewModel.ShowRewardRequest;
        if (reward.TotalCoinGain > 0)
        {
			ShowCoinsAnimation(reward.TotalCoinGain, reward.IsBonus);
		}
        else if (reward.TotalCoinCost > 0)
        {
            ShowCoinsAnimation(-reward.TotalCoinCost);
        }
		if (reward.TotalGemGain > 0)
		{
			ShowGemAnimation(reward.TotalGemGain);
		}
		else if (reward.TotalGemCost > 0)
		{
			ShowGemAnimation(-reward.TotalGemCost);
		}
        if (reward.TotalXpGain > 0)
        {
            ShowXpAnimation(reward.TotalXpGain);
        }
    }

	/// <summary>
	/// isBonus chooses the "gems bonus" or "gems" label, and the string overload below passes it to
	/// AnimatedReward.
	/// </summary>
	public void ShowGemAnimation(int amount, bool isBonus = false, Action callback = null)
	{
		ShowGemAnimation(amount, isBonus ? "gems bonus" : "gems", callback);
	}

	public void ShowCoinsAnimation(int amount, bool isBonus = false, Action callback = null)
	{
		ShowMoneyAnimation(amount, isBonus ? "cash bonus" : "cash", callback);
	}

	private void ShowMoneyAnimation(int amount, string currency, Action callback = null)
	{
		AnimatedReward.ShowMoneyAnimation(amount, currency, callback);
	}

	private void ShowGemAnimation(int amount, string currency, Action callback = null)
	{
		AnimatedReward.ShowGemAnimation(amount, currency, callback);
	}

	public void ShowXpAnimation(int amount, Action callback = null)
	{
		AnimatedReward.ShowExpAnimation(amount, callback);
	}


    public void ShowTipsAnimation(int amount, Action callback = null)
    {
        AnimatedReward.ShowTipsAnimation(amount, callback);
    }

    /// <summary>
    /// Editor context-menu entries that play sample amounts so the animations can be checked
    /// without a real reward.
    /// </summary>
    [ContextMenu("Test Xp Animation")]
    void TestXpAnimation()
    {
        ShowXpAnimation(1000);
    }

    [ContextMenu("Test Coins Animation")]
    void TestCoinsAnimation()
    {
        ShowCoinsAnimation(1000);
    }

    [ContextMenu("Test AI Buy Animations")]
    void TestAIBuyAnimations()
    {
        ShowCoinsAnimation(1000);
        ShowXpAnimation(1000);
    }
	
    [ContextMenu("Test Tips Animations")]
    void TestTipsAnimations()
    {
		ShowCoinsAnimation(50);
        ShowTipsAnimation(25);
    }

    /// <summary>
    /// Fires the trigger on every ShowText change, whatever its new value.
    /// </summary>
    private void ShowTextAnimation(object sender, PropertyChangedEventArgs e)
    {
        this.Animator.SetTrigger(SHOW_TEXT);
    }

    /// <summary>
    /// Acts only when AssistIconName contains "Occasions". It then uses that name to get the
    /// occasion title and background color from GameController; any other name leaves the label and
    /// color as they were.
    /// </summary>
    public void UpdateContent(object sender, PropertyChangedEventArgs e)
    {
        if (ViewModel.AssistIconName != null && ViewModel.AssistIconName.Contains("Occasions"))
        {
            this.TextLabel.text = string.Format("Outfit for {0}?", GameController.Instance.GetOccasionName(ViewModel.AssistIconName));
            this.IconBg.color = GameController.Instance.GetOccasionBgColor(ViewModel.AssistIconName);
        }
    }
}
