/*
 * Drives a special-deal screen. Awake defers _Bind, which wires the widgets to
 * SpecialDealViewModel through an MvvmCross binding set and weak property subscriptions. The view
 * then reacts to model changes: it recolors the navigation and buy buttons, shows a spinning
 * loading overlay while a purchase runs, and plays DOTween slides. An optional info panel, gated
 * by GameController.Instance.ShowSpecialDealInfo, opens over a blocking button that closes it.
 * When the model reports an unlocked deal reward, the main container hides and a popup slides in,
 * waits, slides out and hands over to the reward container.
 */
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using DG.Tweening;
using EvdaFen.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using System.Linq;
using UnityEngine;

[MvxUnityView("Views/UI/SpecialDealView")]
public class SpecialDealView : BaseViewController<SpecialDealViewModel>
{
	public UITexture SpecialDealTexture;
	public UIButton BuyButton;
	public UIButton NextDealButton;
	public UIButton PreviousDealButton;
	public UILabel RemainingTimeLabel;
	public UIButton CloseButton;
	public UILabel LocalPrice;
	public UIPanel LoadingPanel;
	public UISprite ImageLoading;
	public UILabel BuyLabel;

	public UILabel InfoTitle;
	public UIScrollView InfoScrollView;

	public UIKit.UICollectionView SpecialDealItemList;
	public UIButton InfoBtn;
	public UIButton Block;
	public GameObject InfoContainer;
	public GameObject InfoPositioner;
	public float TweenDuration;
	public UIGrid InfoGrid;
	public UISprite TitleEffect;
	public AnimationCurve TitleEffectCurve;


	#region Special Deal Reward

	[Header("Deal Reward")]
	public GameObject MainContainer;
	public GameObject ExtraPanel;
	public GameObject UnlockPopup;
	/// <summary>
	/// Local Y offset where popups are placed before sliding to 0, and where the unlock popup
	/// slides back to before it is hidden.
	/// </summary>
	public float PopupStartingPoint = -800;
	public UITexture DealRewardThumbnail;
	public GameObject DealRewardContainer;
	public UILabel DealRewardLabel;
	public UITexture DealRewardTexture;
	public UIButton BtnViewDealReward;

	#endregion

	protected override void Awake ()
	{
		base.Awake ();
		// Binding goes through DelayBind instead of running here, so _Bind can rely on ViewModel
		// being set.
		this.DelayBind (_Bind);
	}

	private void OnSpecialDealItemChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// When the item list is replaced, the scroll view returns to its start and the grid is
		// laid out again for the new items.
		InfoScrollView.ResetPosition ();
		InfoGrid.Reposition ();
	}

	void OnInfoBtnClicked (GameObject go)
	{
		Block.gameObject.SetActive (true);
		InfoContainer.SetActive (true);
		// Y is set to 0 before tweening to 0, so the panel shows in place and the tween has no
		// distance to cover.
		InfoContainer.transform.localPosition = new Vector3 (InfoContainer.transform.localPosition.x, 0, InfoContainer.transform.localPosition.z);
		InfoContainer.transform.DOLocalMoveY (0, TweenDuration);
	}

	void OnBlockBtnClicked (GameObject go)
	{
		InfoContainer.transform.localPosition = new Vector3 (InfoContainer.transform.localPosition.x, PopupStartingPoint, InfoContainer.transform.localPosition.z);
		// Hiding waits for the tween's OnComplete, so the container and the blocker stay active
		// for TweenDuration seconds after the click.
		InfoContainer.transform.DOLocalMoveY (0, TweenDuration).OnComplete (() => {
			InfoContainer.SetActive (false); 
			Block.gameObject.SetActive (false);
		});
	}

	void BuyingStateChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		ShowLoading (ViewModel.IsPurchasing);
	}

	void OnDealRewardUnlockChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// A null reward leaves the screen unchanged, for example when the property is cleared.
		if (ViewModel.UnlockDealReward == null)
			return;

		MainContainer.SetActive (false);
		ExtraPanel.SetActive (true);
		UnlockPopup.SetActive (true);

		// The reward container stays hidden while the popup plays; the sequence callback shows it
		// afterwards.
		DealRewardContainer.SetActive (false);

		DealRewardLabel.text = string.Format ("{0} Reward Pack Unlocked", ViewModel.UnlockDealReward.DisplayName);

		UnlockPopup.transform.localPosition = new Vector3 (UnlockPopup.transform.localPosition.x, PopupStartingPoint, UnlockPopup.transform.localPosition.z);
		DealRewardContainer.transform.localPosition = new Vector3 (DealRewardContainer.transform.localPosition.x, PopupStartingPoint, DealRewardContainer.transform.localPosition.z);

		// Timeline: the popup slides up over TweenDuration, holds for 3.5 s, slides back to
		// PopupStartingPoint, then the callback runs. With TweenDuration 0.5 the callback fires
		// about 4.5 s after Play.
		Sequence seq = DOTween.Sequence ();
		seq.SetAutoKill (true);
		seq.Append (UnlockPopup.transform.DOLocalMoveY (0, TweenDuration));
		seq.AppendInterval (3.5f);
		seq.Append (UnlockPopup.transform.DOLocalMoveY (PopupStartingPoint, TweenDuration));
		seq.AppendCallback (delegate {
			// Unity objects destroyed while the sequence was playing compare equal to null, so
			// these checks skip widgets that no longer exist.
			if (UnlockPopup != null)
			{
				UnlockPopup.SetActive (false);
			}
			if (DealRewardContainer != null)
			{
				DealRewardContainer.SetActive (true);
				// This tween is started on its own from inside the sequence's callback, since the
				// sequence is already playing.
				DealRewardContainer.transform.DOLocalMoveY (0, TweenDuration);
			}
		});
		seq.Play();
	}

	public override void ViewWillAppear (bool animated)
	{
		base.ViewWillAppear (animated);
	}

	public override void ViewDidAppear (bool animated)
	{
		base.ViewDidAppear (animated);
	}

	void OnCanBuyChanged (object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
	{
		if (ViewModel.CanBuyDeal)
		{
			// The enabled look comes from copying the hover color into the default color.
			// UpdateColor(true) applies it at once instead of fading.
			BuyButton.defaultColor = BuyButton.hover;
		}
		else
		{
			BuyButton.defaultColor = BuyButton.disabledColor;
		}
		BuyButton.UpdateColor (true);
	}

	void OnCanPreviousChanged (object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
	{
		if (ViewModel.CanPressPrevious)
		{
			PreviousDealButton.defaultColor = NextDealButton.hover;
		}
		else
		{
			PreviousDealButton.defaultColor = NextDealButton.disabledColor;
		}
		NextDealButton.UpdateColor (true);
	}

	void OnCanNextChanged (object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
	{
		if (ViewModel.CanPressNext)
		{
			NextDealButton.defaultColor = NextDealButton.hover;
		}
		else
		{
			NextDealButton.defaultColor = NextDealButton.disabledColor;
		}
		NextDealButton.UpdateColor (true);
	}

	public void ShowLoading (bool show)
	{
		GameController.Instance.Log ("Loading: " + show);
		// Depth 100 draws the overlay above panels with lower depth.
		LoadingPanel.depth = 100;
		LoadingPanel.gameObject.SetActive (show);
		if (show)
		{
			// Each loop turns the spinner another -180 degrees in 0.5 s. With -1 loops and
			// Incremental mode it spins until the DOKill below.
			ImageLoading.transform.DORotate (new Vector3 (0, 0, -180), 0.5f, RotateMode.FastBeyond360).SetLoops (-1, LoopType.Incremental).Play ();
		}
		else
		{
			// DOKill with complete set to true finishes and removes the tweens on the spinner's
			// transform.
			DG.Tweening.ShortcutExtensions.DOKill (ImageLoading.transform, true);
		}
	}

	void _Bind ()
	{
		var set = this.CreateBindingSet<SpecialDealView, SpecialDealViewModel> ();

		// The source is attached to the collection view before binding, so the bound item list
		// feeds the UICollectionView.
		var collectionSource = new MvxCollectionViewSource (SpecialDealItemList);
		SpecialDealItemList.Source = collectionSource;
		set.Bind (collectionSource).To (vm => vm.SpecialDealItemList);

		set.Bind (NextDealButton).To (vm => vm.NextDealCommand); 
		set.Bind (PreviousDealButton).To (vm => vm.PreviousDealCommand);
		set.Bind (BuyButton).To (vm => vm.BuyCommand);
		set.Bind (SpecialDealTexture).To (vm => vm.SpecialDealTextureName);
		// RemainingTime passes through Converters.TimerText with parameter 3 before it reaches the
		// label.
		set.Bind (RemainingTimeLabel).To (vm => vm.RemainingTime).WithConversion (Converters.TimerText, 3); 
		set.Bind (CloseButton).To (vm => vm.CloseCommand);
		set.Bind (LocalPrice).To (vm => vm.LocalPrice);
		set.Bind (BuyLabel).To (vm => vm.BuyLabel);

		set.Bind (InfoTitle).To (vm => vm.InfoLabel);

		set.Bind (DealRewardThumbnail).To (vm => vm.DealRewardThumbnail);
		set.Bind (DealRewardTexture).To (vm => vm.DealRewardTexture);
		set.Bind (BtnViewDealReward).To (vm => vm.ShowDealRewardCommand);

		// The "active" target toggles the button's GameObject, so a navigation button disappears,
		// not just greys out, when the model disallows it.
		set.Bind (NextDealButton.gameObject).For ("active").To (vm => vm.CanPressNext);
		set.Bind (PreviousDealButton.gameObject).For ("active").To (vm => vm.CanPressPrevious);

		// Apply turns the bindings declared on the set above into live bindings.
		set.Apply ();

		// Each weak subscription is registered with AddDisposable, so it ends with the view's
		// disposal and the model holds no strong reference to the view.
		AddDisposable (ViewModel.WeakSubscribe (() => ViewModel.CanPressNext, OnCanNextChanged));
		AddDisposable (ViewModel.WeakSubscribe (() => ViewModel.CanPressPrevious, OnCanNextChanged));
		AddDisposable (ViewModel.WeakSubscribe (() => ViewModel.IsPurchasing, BuyingStateChanged));

		AddDisposable (ViewModel.WeakSubscribe (() => ViewModel.SpecialDealItemList, OnSpecialDealItemChanged));

		AddDisposable (ViewModel.WeakSubscribe(() => ViewModel.UnlockDealReward, OnDealRewardUnlockChanged));

		// Called directly with the default null arguments to apply the initial CanBuyDeal state.
		OnCanBuyChanged ();
		InfoContainer.SetActive (false);
		Block.gameObject.SetActive (false);
		// The info button and its click handlers are set up only when ShowSpecialDealInfo is true;
		// otherwise the info panel cannot be opened.
		InfoBtn.gameObject.SetActive (GameController.Instance.ShowSpecialDealInfo);

		if (GameController.Instance.ShowSpecialDealInfo)
		{
			UIEventListener.Get (InfoBtn.gameObject).onClick += OnInfoBtnClicked;
			UIEventListener.Get (Block.gameObject).onClick += OnBlockBtnClicked;
			// The title shine slides to local X 600 over 3 s, restarting each loop, eased by
			// TitleEffectCurve. Its OnStart also starts an endless 1 s alpha yoyo toward 0.
			TitleEffect.transform.DOLocalMoveX (600, 3).SetLoops (-1).OnStart (delegate {
				DOTween.To (() => TitleEffect.alpha, x => TitleEffect.alpha = x, 0, 1).SetLoops (-1, LoopType.Yoyo).SetEase (Ease.Linear).Play ();
			}).SetEase (TitleEffectCurve);
		}

	}

	void Effect ()
	{
		DOTween.To (() => TitleEffect.alpha, x => TitleEffect.alpha = x, 0, 1).SetLoops (-1, LoopType.Yoyo).SetEase (Ease.Linear).Play ();
	}

}
