/*
 * Drives a status bar built with NGUI and MvvmCross. It has three layouts: normal, half and white.
 * The three copies of the coin, gem, XP and VIP widgets are all bound to the same view-model
 * values. Awake binds every widget and subscribes to view-model and service properties. Each
 * property change calls a small handler that toggles objects, repositions tables or plays DOTween
 * animations. The handlers also run the slide-in chat panel, the club join-request banner, the
 * mystery-box shake, and the outfit and boutique previews. Update retries the chat connection on a
 * timer and, in the editor only, handles a few debug keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using DG.Tweening;
using EvdaFen;
using EvdaFen.IO;
using EvdaFen.Imaging;
using SellaZo.Models.DB;
using UIKit;
using UnityEngine;

/// <summary>
/// MvvmCross view loaded from the given resource path. Each field below is assigned in the Unity
/// inspector and read by the handlers.
/// </summary>
[MvxUnityView("Views/UI/StatusBarView")]
public class StatusBarView : BaseViewController<StatusBarViewModel>
{
	public GameObject NormalStatus;

	public GameObject DressupStatus;

	public GameObject ChallengeStatus;

	public UICollectionView ChatList;

	public AnimatedCoinContainer CoinContainer;

	public AnimatedCoinContainer CoinContainer2;

	public AnimatedCoinContainer CoinContainer3;

	public AnimatedGemContainer GemContainer;

	public AnimatedGemContainer GemContainer2;

	public AnimatedGemContainer GemContainer3;

	public AnimatedXPContainer XPContainer;

	public AnimatedXPContainer XPContainer2;

	public AnimatedXPContainer XPContainer3;

	public AnimatedVIPPointsContainer VIPContainer;

	public AnimatedVIPPointsContainer VIPContainer2;

	public AnimatedVIPPointsContainer VIPContainer3;

	public UIButton VipBtn;

	public UIButton VipBtn2;

	public UIButton VipBtn3;

	public UIButton SocialBtn;

	public UIButton SocialBtn2;

	public UIButton SocialBtn3;

	public UIButton DealCollectorBtn;

	public UITable TopRightTable;

	public GameObject SocialNotify;

	public GameObject SocialNotify2;

	public GameObject SocialNotify3;

	public UISprite ChatContainer;

	public UISprite ClubContainerContainer;

	public UIButton MysteryBtn;

	public UISprite MysteryIndicator;

	public UIGrid LeftTopGrid;

	public ContestIndicatorView ContestIndicatorView;

	public ContestIndicatorView ContestIndicatorView2;

	public GameObject OutfitContainer;

	public GameObject OutfitInfomationContainer;

	public UILabel OutfitName;

	public UILabel OutfitLevel;

	public GameObject BoutiqueContainer;

	public GameObject BoutiqueInfomationContainer;

	public UILabel BoutiqueName;

	public UILabel BoutiqueLevel;

	public UITexture BoutiqueTexture;

	public GameObject BoutiqueLoading;

	public UIInput Input;

	public UILabel NewsLabel;

	public UIButton UserMessageEditButton;

	public UIButton UserMessageSendButton;

	public UIButton InfoButton;

	public UIButton ClubContainerButton;

	public UITable ChatTable;

	public UIGrid ChatGrid;

	[Space(10f)]
	public UILabel ClubName;

	[Space(10f)]
	public UILabel ClubDescription;

	public UITexture ClubIcon;

	[Space(10f)]
	public UIButton ChatCloseButton;

	public UISprite background;

	public UITexture TextureContestBg;

	public UITexture TextureDressingRoomBg;

	public UIPanel RootPanel;

	public UIPanel ChatListPanel;

	public UIButton CloseOutfit;

	public UIButton BtnProfile;

	public UIButton CloseBoutique;

	/// <summary>
	/// Wraps OnEditFinished in one fixed instance, so StartEdit can check with Contains whether it
	/// is already in Input.onSubmit before adding it.
	/// </summary>
	private EventDelegate OnEditFinishedDelegate;

	/// <summary>
	/// Base local X of the chat container. OnOpenChatChanged tweens the container to this value
	/// plus or minus the container's width.
	/// </summary>
	private float ChatContainerPosX;

	public GameObject StatusBarContainer;

	public DownloadProgressView DownloadProgress;

	public GameObject DownloadProgressPosition;

	public UIWrapContent WrapContent;

	public UITable NewRequestTable;

	public GameObject NewRequestContainer;

	public UIButton NewRequestCloseBtn;

	public UIButton NewRequestGoBtn;

	public UILabel NewRequestText;

	public UIButton ShareBoutiqueBtn;

	public UIPanel ChatTopLayerPanel;

	/// <summary>
	/// Flag that OnNewMysterySetCountChanged sets to true the first time it shows the mystery
	/// indicator.
	/// </summary>
	private bool _SendTenjinMysteryBox;

	/// <summary>
	/// Holds the whole-second value of GameTime.Time seen in the last Update.
	/// </summary>
	private int _LastGCTime;

	/// <summary>
	/// Whole second of the last reconnect check in Update, so that check runs at most once per
	/// second. It starts at 1, so a check at second 1 is skipped until another second has been
	/// recorded.
	/// </summary>
	private int _LastTryConnectTime = 1;

	private string ProfilerPath = string.Empty;

	private int coinEarn = 1;

	public int time = -20;

	/// <summary>
	/// Exactly one of the three layout roots is active for the current type. The background is
	/// opaque only for White. For example, Half activates DressupStatus and sets alpha to 0.
	/// </summary>
	public void SetStatus()
	{
		NormalStatus.SetActive(ViewModel.CurrentStatusBarType == StatusBarViewModel.StatusBarType.Normal);
		DressupStatus.SetActive(ViewModel.CurrentStatusBarType == StatusBarViewModel.StatusBarType.Half);
		ChallengeStatus.SetActive(ViewModel.CurrentStatusBarType == StatusBarViewModel.StatusBarType.White);
		background.alpha = ((ViewModel.CurrentStatusBarType != StatusBarViewModel.StatusBarType.White) ? 0f : 1f);
	}

	/// <summary>
	/// DelayBind defers the block until the view has a binding context. The fluent bindings only
	/// take effect at set.Apply(). The WeakSubscribe handlers fire only on later change
	/// notifications, so the calls at the end of the block bring every widget in line with the
	/// current values. Each subscription goes through AddDisposable, which ties its lifetime to the
	/// view.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.DelayBind(delegate
		{
			var set = this.CreateBindingSet<StatusBarView, StatusBarViewModel>();
			// The collection view gets an MvxCollectionViewSource whose item list is bound to the
			// view model's chat list.
			MvxCollectionViewSource chatListSource = new MvxCollectionViewSource(ChatList);
			ChatList.Source = chatListSource;
			set.Bind(chatListSource).To(vm => vm.ChatList);
			// The download progress prefab is created at runtime from Resources and placed under
			// DownloadProgressPosition. Its DataContext follows ProgressViewModel.
			DownloadProgress = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Views/UI/DownloadProgressView"))).GetComponent<DownloadProgressView>();
			set.Bind(DownloadProgress).For(s => s.DataContext)
				.To(vm => vm.ProgressViewModel);
			DownloadProgress.transform.SetParent(DownloadProgressPosition.transform);
			DownloadProgress.TargetGO = DownloadProgressPosition;
			set.Bind(TextureContestBg).To(vm => vm.ContestBgTexture);
			// The contest background object is active only while ContestBgTexture is non-null,
			// through the NotNull converter.
			set.Bind(TextureContestBg.gameObject).For("active")
				.To(vm => vm.ContestBgTexture)
				.WithConversion(Converters.NotNull, null);
			// When new raw image bytes arrive, TestUpdateBg decodes them into the same contest
			// background texture.
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ResultImageRawData, delegate
			{
				TestUpdateBg();
			}));
			set.Bind(CoinContainer.CoinLabel).To(vm => vm.UserDataService.UserData.UserCoin);
			set.Bind(CoinContainer2.CoinLabel).To(vm => vm.UserDataService.UserData.UserCoin);
			set.Bind(CoinContainer3.CoinLabel).To(vm => vm.UserDataService.UserData.UserCoin);
			set.Bind(GemContainer.GemLabel).To(vm => vm.UserDataService.UserData.UserGem);
			set.Bind(GemContainer2.GemLabel).To(vm => vm.UserDataService.UserData.UserGem);
			set.Bind(GemContainer3.GemLabel).To(vm => vm.UserDataService.UserData.UserGem);
			// StringFormat turns a level of 12 into "Lv12". The same format is used for all three
			// XP containers.
			set.Bind(XPContainer.LevelLabel).To(vm => vm.UserDataService.UserData.UserLevel)
				.WithConversion(Converters.StringFormat, "Lv{0}");
			set.Bind(XPContainer2.LevelLabel).To(vm => vm.UserDataService.UserData.UserLevel)
				.WithConversion(Converters.StringFormat, "Lv{0}");
			set.Bind(XPContainer3.LevelLabel).To(vm => vm.UserDataService.UserData.UserLevel)
				.WithConversion(Converters.StringFormat, "Lv{0}");
			set.Bind(XPContainer.XpLabel).To(vm => vm.XpBarLabelText);
			set.Bind(XPContainer2.XpLabel).To(vm => vm.XpBarLabelText);
			set.Bind(XPContainer3.XpLabel).To(vm => vm.XpBarLabelText);
			// OneWay pushes XpBarProgress into the bar's fillAmount. The sprite never writes back.
			set.Bind(XPContainer.XpProgressBar).For(x => x.fillAmount)
				.To(vm => vm.XpBarProgress)
				.OneWay();
			set.Bind(XPContainer2.XpProgressBar).For(x => x.fillAmount)
				.To(vm => vm.XpBarProgress)
				.OneWay();
			set.Bind(XPContainer3.XpProgressBar).For(x => x.fillAmount)
				.To(vm => vm.XpBarProgress)
				.OneWay();
			set.Bind(XPContainer.XpDetailsBox.gameObject).To(vm => vm.MainMenuViewModel.ShowXpDetailsBox);
			set.Bind(XPContainer2.XpDetailsBox.gameObject).To(vm => vm.MainMenuViewModel.ShowXpDetailsBox);
			set.Bind(XPContainer3.XpDetailsBox.gameObject).To(vm => vm.MainMenuViewModel.ShowXpDetailsBox);
			set.Bind(VipBtn).To(vm => vm.ShowVIPCommand);
			set.Bind(VIPContainer.VIP_LevelLabel).To(vm => vm.UserDataService.UserData.UserVIP_Level)
				.WithConversion(Converters.StringFormat, "VIP {0}");
			set.Bind(VIPContainer.gameObject).For("active")
				.To(vm => vm.ShowVipContainer);
			// The VIP sliders are not bound. OnVIPPointChanged copies VipPtBarProgress into all
			// three whenever it changes.
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.VipPtBarProgress, delegate
			{
				OnVIPPointChanged();
			}));
			set.Bind(VipBtn2).To(vm => vm.ShowVIPCommand);
			set.Bind(VipBtn3).To(vm => vm.ShowVIPCommand);
			set.Bind(VIPContainer2.VIP_LevelLabel).To(vm => vm.UserDataService.UserData.UserVIP_Level)
				.WithConversion(Converters.StringFormat, "VIP {0}");
			set.Bind(VIPContainer2.gameObject).For("active")
				.To(vm => vm.ShowVipContainer);
			set.Bind(VIPContainer3.VIP_LevelLabel).To(vm => vm.UserDataService.UserData.UserVIP_Level)
				.WithConversion(Converters.StringFormat, "VIP {0}");
			set.Bind(VIPContainer3.gameObject).For("active")
				.To(vm => vm.ShowVipContainer);
			set.Bind(XPContainer.Button.gameObject).For("active")
				.To(vm => vm.MainMenuViewModel.ShowXpContainer);
			set.Bind(XPContainer2.Button.gameObject).For("active")
				.To(vm => vm.MainMenuViewModel.ShowXpContainer);
			set.Bind(XPContainer3.Button.gameObject).For("active")
				.To(vm => vm.MainMenuViewModel.ShowXpContainer);
			set.Bind(CoinContainer.Button.gameObject).For("active")
				.To(vm => vm.MainMenuViewModel.ShowCoinGemContainer);
			set.Bind(CoinContainer2.Button.gameObject).For("active")
				.To(vm => vm.MainMenuViewModel.ShowCoinGemContainer);
			set.Bind(CoinContainer3.Button.gameObject).For("active")
				.To(vm => vm.MainMenuViewModel.ShowCoinGemContainer);
			set.Bind(GemContainer.Button.gameObject).For("active")
				.To(vm => vm.MainMenuViewModel.ShowCoinGemContainer);
			set.Bind(GemContainer2.Button.gameObject).For("active")
				.To(vm => vm.MainMenuViewModel.ShowCoinGemContainer);
			set.Bind(GemContainer3.Button.gameObject).For("active")
				.To(vm => vm.MainMenuViewModel.ShowCoinGemContainer);
			// NotEqualTo 0 makes the badge visible for any non-zero count. For example, 3 shows it
			// and 0 hides it.
			set.Bind(SocialNotify).For("active")
				.To(vm => vm.SocialNotifyCount)
				.WithConversion(Converters.NotEqualTo, 0);
			set.Bind(SocialNotify2).For("active")
				.To(vm => vm.SocialNotifyCount)
				.WithConversion(Converters.NotEqualTo, 0);
			set.Bind(SocialNotify3).For("active")
				.To(vm => vm.SocialNotifyCount)
				.WithConversion(Converters.NotEqualTo, 0);
			set.Bind(DealCollectorBtn.gameObject).For("active")
				.To(vm => vm.MainMenuViewModel.ShowDealCollectorBtn);
			set.Bind(DealCollectorBtn).To(vm => vm.MainMenuViewModel.ShowDealCollectorPanelCommand);
			set.Bind(XPContainer.Button).To(vm => vm.MainMenuViewModel.GainXpCommand);
			set.Bind(XPContainer2.Button).To(vm => vm.MainMenuViewModel.GainXpCommand);
			set.Bind(XPContainer3.Button).To(vm => vm.MainMenuViewModel.GainXpCommand);
			set.Bind(CoinContainer.Button).To(vm => vm.MainMenuViewModel.GainCoinsCommand);
			set.Bind(CoinContainer2.Button).To(vm => vm.MainMenuViewModel.GainCoinsCommand);
			set.Bind(CoinContainer3.Button).To(vm => vm.MainMenuViewModel.GainCoinsCommand);
			set.Bind(GemContainer.Button).To(vm => vm.MainMenuViewModel.GainGemsCommand);
			set.Bind(GemContainer2.Button).To(vm => vm.MainMenuViewModel.GainGemsCommand);
			set.Bind(GemContainer3.Button).To(vm => vm.MainMenuViewModel.GainGemsCommand);
			// The info command gets false from this button. OnNewRequestGoBtnClicked runs the same
			// command with true.
			set.Bind(InfoButton).To(vm => vm.InfoClickedCommand)
				.CommandParameter(false);
			set.Bind(SocialBtn).To(vm => vm.SocialCommand);
			set.Bind(SocialBtn2).To(vm => vm.SocialCommand);
			set.Bind(SocialBtn3).To(vm => vm.SocialCommand);
			set.Bind(MysteryBtn).To(vm => vm.MysteryCommand);
			// Showing or hiding the slot panel can change whether the mystery button is visible on
			// iPad-ratio screens.
			AddDisposable(ViewModel.MainMenuViewModel.SlotPanel.WeakSubscribe(() => ViewModel.MainMenuViewModel.SlotPanel.IsShow, delegate
			{
				OnSlotPanelShowChanged();
			}));
			// A locked mystery feature hides the button here. OnSlotPanelShowChanged and
			// OnNewMysterySetCountChanged both return early while it is locked, so the button
			// stays hidden.
			if (GameController.Instance.IsMysteryLocked)
			{
				MysteryBtn.gameObject.SetActive(false);
			}
			set.Bind(ClubContainerButton).To(vm => vm.ClubContainerButtonCommand);
			set.Bind(ChatCloseButton).To(vm => vm.ChatCloseCommand)
				.CommandParameter(false);
			set.Bind(CloseOutfit).To(vm => vm.ChatCloseCommand)
				.CommandParameter(false);
			set.Bind(CloseBoutique).To(vm => vm.ChatCloseCommand)
				.CommandParameter(false);
			set.Bind(BtnProfile).To(vm => vm.ProfileCommand);
			set.Bind(ShareBoutiqueBtn).To(vm => vm.SnapBoutiqueCommand);
			set.Bind(ContestIndicatorView).For(s => s.DataContext)
				.To(vm => vm.ContestIndicatorViewModel);
			set.Bind(ContestIndicatorView2).For(s => s.DataContext)
				.To(vm => vm.ContestIndicatorViewModel);
			// All bindings declared on set above become active here.
			set.Apply();
			// Every change to the club's request list rebuilds the request banner text and its
			// visibility through OnRequestUpdate.
			AddDisposable(ViewModel.ClubService.WeakSubscribe(() => ViewModel.ClubService.MyClubRequestList, delegate
			{
				OnRequestUpdate();
			}));
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.CurrentStatusBarType, delegate
			{
				SetStatus();
			}));
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsOpenChat, delegate
			{
				OnOpenChatChanged();
			}));
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsShowOutfit, delegate
			{
				OnShowOutfitChanged();
			}));
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsShowBoutique, delegate
			{
				OnShowBoutiqueChanged();
			}));
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ChatList, delegate
			{
				OnChatListChanged();
			}));
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ClubContainer, delegate
			{
				OnClubContainerChanged();
			}));
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.PanelDepth, delegate
			{
				OnPanelDepthChanged();
			}));
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsShowStatusBar, delegate
			{
				OnIsShowStatusBarChanged();
			}));
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsResetChatList, delegate
			{
				ScrollChatToTop();
			}));
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShareBoutiqueEnabled, delegate
			{
				ShareBoutiqueEnabledChanged();
			}));
			AddDisposable(ViewModel.ClubService.WeakSubscribe(() => ViewModel.ClubService.MyClubInfo, delegate
			{
				OnClubInfoChanged();
			}));
			AddDisposable(ViewModel.UserDataService.UserData.WeakSubscribe(() => ViewModel.UserDataService.UserData.UserLevel, delegate
			{
				OnLevelChanged();
			}));
			// Both a change in MysteryBoxPick and a change in the service's new-set count go to
			// the same handler. That handler picks between shaking, a static indicator and no
			// indicator.
			AddDisposable(ViewModel.UserDataService.UserData.WeakSubscribe(() => ViewModel.UserDataService.UserData.MysteryBoxPick, delegate
			{
				OnNewMysterySetCountChanged();
			}));
			AddDisposable(GameController.Instance.MysteryService.WeakSubscribe(() => GameController.Instance.MysteryService.NewMysterySetCount, delegate
			{
				OnNewMysterySetCountChanged();
			}));
			// The top-right table holds the deal collector button and the contest indicator. It is
			// laid out again whenever either one's visibility changes, or when the view model
			// raises UpdateIndicatorPosition.
			AddDisposable(ViewModel.MainMenuViewModel.WeakSubscribe(() => ViewModel.MainMenuViewModel.ShowDealCollectorBtn, delegate
			{
				TopRightTableReposition();
			}));
			AddDisposable(ViewModel.ContestIndicatorViewModel.WeakSubscribe(() => ViewModel.ContestIndicatorViewModel.IsShow, delegate
			{
				TopRightTableReposition();
			}));
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.UpdateIndicatorPosition, delegate
			{
				TopRightTableReposition();
			}));
			// Click handlers are attached through NGUI's UIEventListener rather than through
			// bindings.
			UIEventListener.Get(NewRequestGoBtn.gameObject).onClick += OnNewRequestGoBtnClicked;
			UIEventListener.Get(NewRequestCloseBtn.gameObject).onClick += OnNewRequestCloseBtnClicked;
			UIEventListener.Get(UserMessageEditButton.gameObject).onClick += OnMessageEditButtonClicked;
			UIEventListener.Get(UserMessageSendButton.gameObject).onClick += OnMessageSendButtonClicked;
			OnEditFinishedDelegate = new EventDelegate(delegate
			{
				OnEditFinished();
			});
			// Club name and description are filled at startup only when the user is already in a
			// club. Later changes come through the MyClubInfo subscription.
			if (ViewModel.ClubService.ClubStatus == ClubStatus.YESCLUB)
			{
				OnClubInfoChanged();
			}
			// Rows are sorted by GameObject name in reverse order. Because b is compared with a, a
			// row named "B" sorts before one named "A".
			ChatTable.onCustomSort = (a, b) => string.Compare(b.name, a.name);
			// Starting state: chat container present, outfit and boutique previews hidden, close
			// button hidden.
			ChatContainer.gameObject.SetActive(true);
			OutfitContainer.gameObject.SetActive(false);
			BoutiqueContainer.gameObject.SetActive(false);
			ChatCloseButton.gameObject.SetActive(false);
			OnLevelChanged();
			SetStatus();
			OnRequestUpdate();
			// The chat list panel stays disabled until OnOpenChatChanged opens the chat.
			ChatListPanel.enabled = false;
			// EventDelegate.Set replaces any submit handlers already on the input with
			// OnSubmitInput alone.
			EventDelegate.Set(Input.onSubmit, OnSubmitInput);
			UIEventListener.Get(Input.gameObject).onSelect += OnInputSelect;
			ShareBoutiqueEnabledChanged();
			OnOpenChatChanged();
			OnVIPPointChanged();
			OnNewMysterySetCountChanged();
			OnSlotPanelShowChanged();
			ViewModel.ContestIndicatorViewModel.Refresh();
			TopRightTableReposition();
		});
	}

	/// <summary>
	/// Destroys the label's current texture unless it is the shared "whiteSquare" texture, then
	/// clears the reference. The bool cast is Unity's check, so it is false both for null and for
	/// an already destroyed texture.
	/// </summary>
	private void RemoveTexture(UITexture uiTexture)
	{
		Texture mainTexture = uiTexture.mainTexture;
		if ((bool)mainTexture && mainTexture.name != "whiteSquare")
		{
			UnityEngine.Object.DestroyImmediate(mainTexture);
			uiTexture.mainTexture = null;
		}
	}

	/// <summary>
	/// Frees the previous texture first, then decodes the bytes into a new Texture2D without
	/// mipmaps. Null or undecodable data makes a constructor or the decoder throw. The catch then
	/// leaves the widget with no texture instead of failing the caller.
	/// </summary>
	private void LoadTexture(UITexture uiTexture, byte[] rawData)
	{
		RemoveTexture(uiTexture);
		try
		{
			using (MemoryStream stream = new MemoryStream(rawData))
			{
				// The decoder is created from the stream and then decodes from that same stream.
				// Its width, height and format size the new texture.
				TextureDecoder textureDecoder = TextureDecoder.Create(stream);
				textureDecoder.Decode(stream, null);
				Texture2D tex = new Texture2D(textureDecoder.Width, textureDecoder.Height, textureDecoder.TextureFormat, false);
				tex.LoadImageRaw(textureDecoder, 0, true);
				uiTexture.mainTexture = tex;
			}
		}
		catch
		{
			uiTexture.mainTexture = null;
		}
	}

	/// <summary>
	/// Loads the view model's ResultImageRawData into the contest background through LoadTexture.
	/// </summary>
	public void TestUpdateBg()
	{
		LoadTexture(TextureContestBg, ViewModel.ResultImageRawData);
	}

	/// <summary>
	/// Only on iPad-ratio screens while the social button is shown is the mystery button hidden
	/// behind an open slot panel. Otherwise it is always shown. The left grid is laid out again
	/// afterwards because the button's visibility may have changed.
	/// </summary>
	private void OnSlotPanelShowChanged()
	{
		if (!GameController.Instance.IsMysteryLocked)
		{
			if (GameController.Instance.ScreenRatioType == GameController.ScreenRatioEnum.IPAD && SocialBtn.gameObject.activeSelf)
			{
				MysteryBtn.gameObject.SetActive(!ViewModel.MainMenuViewModel.SlotPanel.IsShow);
			}
			else
			{
				MysteryBtn.gameObject.SetActive(true);
			}
			LeftTopGrid.repositionNow = true;
		}
	}

	/// <summary>
	/// Three cases. Picks waiting (MysteryBoxPick &gt; 0) shows the indicator and starts an endless
	/// shake. Unseen mystery sets without picks show the indicator and stop the shake. Neither
	/// shows nothing and stops the shake. Rewind works on tweens whose id is MysteryBtn, which
	/// sends them back to their start and pauses them.
	/// </summary>
	private void OnNewMysterySetCountChanged()
	{
		if (GameController.Instance.IsMysteryLocked || GameController.Instance.MysteryService == null)
		{
			return;
		}
		if (ViewModel.UserDataService.UserData.MysteryBoxPick > 0)
		{
			DOTween.IsTweening(MysteryBtn);
			DOTween.Rewind(MysteryBtn);
			MysteryIndicator.gameObject.SetActive(true);
			// One loop lasts 2.3 s of intervals. It resets the rotation, waits 1 s, starts a 1 s
			// punch of 20 degrees around Z, waits 1.3 s and resets again. The punch runs on its
			// own, so it adds no length to the sequence.
			DG.Tweening.Sequence sequence = DOTween.Sequence();
			sequence.AppendCallback(delegate
			{
				MysteryBtn.transform.rotation = Quaternion.identity;
			});
			sequence.AppendInterval(1f);
			sequence.AppendCallback(delegate
			{
				MysteryBtn.transform.DOPunchRotation(new Vector3(0f, 0f, 20f), 1f, 5, 1f).SetEase(Ease.OutSine);
			});
			sequence.AppendInterval(1.3f);
			sequence.AppendCallback(delegate
			{
				MysteryBtn.transform.rotation = Quaternion.identity;
			});
			// The id MysteryBtn lets the Rewind calls in this method find the loop again.
			// SetLoops(-1) repeats it without end.
			sequence.SetId(MysteryBtn);
			sequence.SetLoops(-1);
			sequence.Play();
			try
			{
				if (!_SendTenjinMysteryBox)
				{
					_SendTenjinMysteryBox = true;
				}
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}
		else if (GameController.Instance.MysteryService.NewMysterySetCount.Count > 0)
		{
			MysteryIndicator.gameObject.SetActive(true);
			DOTween.IsTweening(MysteryBtn);
			DOTween.Rewind(MysteryBtn);
			try
			{
				if (!_SendTenjinMysteryBox)
				{
					_SendTenjinMysteryBox = true;
				}
			}
			catch (Exception exception2)
			{
				Debug.LogException(exception2);
			}
		}
		else
		{
			MysteryIndicator.gameObject.SetActive(false);
			DOTween.Rewind(MysteryBtn);
		}
	}

	/// <summary>
	/// Copies VipPtBarProgress unchanged into the value of each of the three VIP sliders.
	/// </summary>
	private void OnVIPPointChanged()
	{
		VIPContainer.Slider.value = ViewModel.VipPtBarProgress;
		VIPContainer2.Slider.value = ViewModel.VipPtBarProgress;
		VIPContainer3.Slider.value = ViewModel.VipPtBarProgress;
	}

	private void OnSubmitInput()
	{
		Debug.LogWarning("OnSubmitInput");
	}

	private void OnInputSelect(GameObject go, bool state)
	{
		Debug.LogWarning("OnInputSelect: " + state);
	}

	/// <summary>
	/// Runs at startup and on each ShareBoutiqueEnabled change. In every case it sets the share
	/// button inactive.
	/// </summary>
	private void ShareBoutiqueEnabledChanged()
	{
		ShareBoutiqueBtn.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Springs the chat panel back to local origin with strength 8. When the spring settles, the
	/// chat table is laid out again.
	/// </summary>
	public void ScrollChatToTop()
	{
		SpringPanel.Begin(ChatListPanel.gameObject, Vector3.zero, 8f).onFinished = delegate
		{
			ChatTable.repositionNow = true;
		};
	}

	/// <summary>
	/// Acts only when the panel's local Y is at least 20. It then springs the panel by y. For
	/// example, from 50 with y = -30 the target is 20. Below 20 nothing moves and callBack is never
	/// invoked.
	/// </summary>
	public void ScrollChat(float y, Action callBack = null)
	{
		if (ChatListPanel.transform.localPosition.y >= 20f)
		{
			Vector3 targetPosition = ChatListPanel.transform.localPosition + new Vector3(0f, y);
			SpringPanel.Begin(ChatListPanel.gameObject, targetPosition, 8f).onFinished = delegate
			{
				callBack?.Invoke();
			};
		}
	}

	/// <summary>
	/// Stores the ids of every current request as seen in Preferences, so OnRequestUpdate will not
	/// treat them as new, then hides the banner.
	/// </summary>
	private void OnNewRequestCloseBtnClicked(GameObject go)
	{
		List<string> requestIds = ViewModel.ClubService.MyClubRequestList.Select((UserProfile x) => x.user_id).ToList();
		Preferences.Instance.SetArrayList(ClubService.NEW_REQUEST_PREF_KEY, new ArrayList(requestIds));
		SetNewRequestObject(enable: false);
	}

	/// <summary>
	/// Same as closing, but it also runs the info command with true.
	/// </summary>
	private void OnNewRequestGoBtnClicked(GameObject go)
	{
		SetNewRequestObject(enable: false);
		List<string> requestIds = ViewModel.ClubService.MyClubRequestList.Select((UserProfile x) => x.user_id).ToList();
		Preferences.Instance.SetArrayList(ClubService.NEW_REQUEST_PREF_KEY, new ArrayList(requestIds));
		ViewModel.InfoClickedCommand.Execute(true);
	}

	/// <summary>
	/// The label pluralises on counts above 1. For example, 0 gives "You have 0 Request", 1 gives
	/// "You have 1 Request" and 3 gives "You have 3 Requests". Only a club leader in a club can get
	/// a banner. Any other user always has it hidden.
	/// </summary>
	private void OnRequestUpdate()
	{
		string textString = $"You have {ViewModel.ClubService.MyClubRequestList.Count} Request{((ViewModel.ClubService.MyClubRequestList.Count <= 1) ? string.Empty : "s")}";
		bool hasNewRequest = false;
		if (DynamoDBService.MyUserProfile.IsLeader && ViewModel.ClubService.ClubStatus == ClubStatus.YESCLUB)
		{
			List<string> requestIds = ViewModel.ClubService.MyClubRequestList.Select((UserProfile x) => x.user_id).ToList();
			// With a stored seen-list, a request counts as new if its id is missing from that
			// list. With no stored key yet, any request at all counts as new.
			if (Preferences.Instance.HasKey(ClubService.NEW_REQUEST_PREF_KEY))
			{
				List<string> seenIds = Preferences.Instance.GetArrayList(ClubService.NEW_REQUEST_PREF_KEY, new ArrayList()).ToList<string>();
				foreach (string item in requestIds)
				{
					if (!seenIds.Contains(item))
					{
						hasNewRequest = true;
					}
				}
			}
			else
			{
				hasNewRequest = ViewModel.ClubService.MyClubRequestList.Count > 0;
			}
			// Each update that finds new requests while the chat is closed adds one to the social
			// badge count.
			if (hasNewRequest && !ViewModel.IsOpenChat)
			{
				ViewModel.SocialNotifyCount++;
			}
		}
		SetNewRequestObject(hasNewRequest);
		SetNewRequestText(textString);
	}

	/// <summary>
	/// The table is laid out again after the container is toggled, so the rows account for its new
	/// visibility.
	/// </summary>
	public void SetNewRequestObject(bool enable)
	{
		NewRequestContainer.SetActive(enable);
		NewRequestTable.Reposition();
	}

	public void SetNewRequestText(string text)
	{
		NewRequestText.text = text;
	}

	/// <summary>
	/// Shows or hides the whole status bar container to match IsShowStatusBar.
	/// </summary>
	private void OnIsShowStatusBarChanged()
	{
		StatusBarContainer.SetActive(ViewModel.IsShowStatusBar);
	}

	/// <summary>
	/// Sets the root panel to PanelDepth. It then walks every UIPanel found under the root,
	/// inactive ones included, giving each the root's depth plus its index plus one. OutfitPanel's
	/// value goes through Mathf.Abs, which changes it only when that sum is negative.
	/// </summary>
	private void OnPanelDepthChanged()
	{
		RootPanel.depth = ViewModel.PanelDepth;
		UIPanel[] panels = RootPanel.gameObject.GetComponentsInChildren<UIPanel>(includeInactive: true);
		for (int i = 0; i < panels.Length; i++)
		{
			if (panels[i].gameObject.name.Equals("OutfitPanel"))
			{
				panels[i].depth = Mathf.Abs(RootPanel.depth + (i + 1));
			}
			else
			{
				panels[i].depth = RootPanel.depth + (i + 1);
			}
		}
	}

	private void TopRightTableReposition()
	{
		TopRightTable.Reposition();
	}

	/// <summary>
	/// Shows social buttons 1 and 2 according to CanEnableSocial and lays out the left grid again.
	/// It also copies the level as a string into the user's DynamoDB profile object.
	/// </summary>
	private void OnLevelChanged()
	{
		SocialBtn.gameObject.SetActive(ViewModel.CanEnableSocial);
		SocialBtn2.gameObject.SetActive(ViewModel.CanEnableSocial);
		LeftTopGrid.repositionNow = true;
		DynamoDBService.MyUserProfile.user_level = ViewModel.UserDataService.UserData.UserLevel.ToString();
	}

	/// <summary>
	/// The club container shows only when the user has no club. In that case the profile button is
	/// enlarged to 1.5 times its size; otherwise it is set to normal size. The news label takes the
	/// container's text either way.
	/// </summary>
	private void OnClubContainerChanged()
	{
		ClubContainerContainer.gameObject.SetActive(!ViewModel.ClubContainer.HasClub);
		BtnProfile.transform.localScale = ((!ViewModel.ClubContainer.HasClub) ? new Vector3(1.5f, 1.5f, 1.5f) : Vector3.one);
		NewsLabel.text = ViewModel.ClubContainer.Text;
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);
	}

	/// <summary>
	/// Sets the full description, then compares its length with processedText, the text the label
	/// actually shows. For example, 120 characters with 80 shown leaves 40 hidden, so the first 76
	/// shown characters plus "..." are used. Truncation needs processedText to be at least 4
	/// characters long.
	/// </summary>
	private void OnClubInfoChanged()
	{
		ClubName.text = ViewModel.ClubService.MyClubInfo.ClubDisplayName;
		ClubDescription.text = ViewModel.ClubService.MyClubInfo.ClubDescription;
		int hiddenLength = ViewModel.ClubService.MyClubInfo.ClubDescription.Length - ClubDescription.processedText.Length;
		if (hiddenLength > 0)
		{
			ClubDescription.text = ClubDescription.processedText.Substring(0, ClubDescription.processedText.Length - 4) + "...";
		}
	}

	/// <summary>
	/// Lays the chat table out after a 0.1 s delay instead of at once.
	/// </summary>
	private void OnChatListChanged()
	{
		DG.Tweening.Sequence sequence = DOTween.Sequence();
		sequence.AppendInterval(0.1f);
		sequence.AppendCallback(delegate
		{
			ChatTable.Reposition();
		});
		sequence.Play();
	}

	/// <summary>
	/// Applies the chat message limit and gives the input focus.
	/// </summary>
	private void OnMessageEditButtonClicked(GameObject go)
	{
		Input.characterLimit = ChatService.MSG_LIMIT;
		Input.isSelected = true;
	}

	/// <summary>
	/// Puts the selection end one character before the end of the text. An empty value gives -1. It
	/// also attaches the finish handler at most once and filters emoji out of typed text.
	/// </summary>
	private void StartEdit()
	{
		Input.selectionEnd = Input.value.Length - 1;
		if (!Input.onSubmit.Contains(OnEditFinishedDelegate))
		{
			Input.onSubmit.Add(OnEditFinishedDelegate);
		}
		Input.isSelected = true;
		Input.onValidate = FilterService.RemoveEmoji;
		Input.characterLimit = ChatService.MSG_LIMIT;
	}

	/// <summary>
	/// Sends whatever the input holds, empty text included, then clears the field.
	/// </summary>
	private void OnMessageSendButtonClicked(GameObject go)
	{
		ViewModel.SendMessageCommand.Execute(Input.value);
		Input.value = string.Empty;
	}

	private void OnEditFinished()
	{
	}

	/// <summary>
	/// The chat's top layer panel is hidden while the outfit preview is open. Name and level show
	/// only when neither equals the ChatInfo default value.
	/// </summary>
	private void OnShowOutfitChanged()
	{
		ChatTopLayerPanel.gameObject.SetActive(!ViewModel.IsShowOutfit);
		OutfitContainer.SetActive(ViewModel.IsShowOutfit);
		if (ViewModel.ShowOutfitName.Equals(ChatInfo.DefalutName) || ViewModel.ShowOutfitLevel.Equals(ChatInfo.DefalutUserLevel))
		{
			OutfitInfomationContainer.SetActive(value: false);
			return;
		}
		OutfitInfomationContainer.SetActive(value: true);
		OutfitName.text = ViewModel.ShowOutfitName;
		OutfitLevel.text = ViewModel.ShowOutfitLevel;
	}

	/// <summary>
	/// Same visibility rules as the outfit preview. The boutique image loads asynchronously when
	/// shown. The callback checks IsShowBoutique again, so an image that arrives after closing is
	/// not applied. Closing clears the reference without destroying the texture.
	/// </summary>
	private void OnShowBoutiqueChanged()
	{
		ChatTopLayerPanel.gameObject.SetActive(!ViewModel.IsShowBoutique);
		BoutiqueContainer.SetActive(ViewModel.IsShowBoutique);
		if (ViewModel.ShareBoutiqueInfo.Name.Equals(ChatInfo.DefalutName) || ViewModel.ShareBoutiqueInfo.UserLevel.Equals(ChatInfo.DefalutUserLevel))
		{
			BoutiqueInfomationContainer.SetActive(value: false);
		}
		else
		{
			BoutiqueInfomationContainer.SetActive(value: true);
			BoutiqueName.text = ViewModel.ShareBoutiqueInfo.Name;
			BoutiqueLevel.text = ViewModel.ShareBoutiqueInfo.UserLevel;
		}
		if (ViewModel.IsShowBoutique)
		{
			WWWTextureLoader.Instance.Load(ViewModel.ShareBoutiqueInfo.BoutiqueImage, delegate(Texture2D tex)
			{
				if (ViewModel.IsShowBoutique)
				{
					BoutiqueTexture.mainTexture = tex;
				}
			});
		}
		else
		{
			BoutiqueTexture.mainTexture = null;
		}
	}

	/// <summary>
	/// A running slide is killed first so two tweens never fight over the container. Open targets
	/// ChatContainerPosX plus the width and closed targets it minus the width. For example, with
	/// width 400 and base 0 the targets are 400 and -400. The sequence waits 0.1 s, moves for 0.2 s
	/// and waits 0.1 s.
	/// </summary>
	private void OnOpenChatChanged()
	{
		if (ViewModel.CanEnableSocial)
		{
			SocialBtn.gameObject.SetActive(!ViewModel.IsOpenChat);
			SocialBtn2.gameObject.SetActive(!ViewModel.IsOpenChat);
			LeftTopGrid.repositionNow = true;
		}
		if (DOTween.IsTweening(ChatContainer))
		{
			DOTween.Kill(ChatContainer);
		}
		float offsetX = (0f - ChatContainer.width);
		if (ViewModel.IsOpenChat)
		{
			if (ViewModel.ShowPanelMask)
			{
				ChatCloseButton.gameObject.SetActive(true);
			}
			ChatListPanel.enabled = true;
			ScrollChatToTop();
			NewRequestTable.Reposition();
			// OnOpenedChatWindow is a one-shot callback. It is cleared after running, so it fires
			// only on the first open after it is set.
			if (ViewModel.OnOpenedChatWindow != null)
			{
				ViewModel.OnOpenedChatWindow();
				ViewModel.OnOpenedChatWindow = null;
			}
			offsetX = Mathf.Abs(ChatContainer.width);
		}
		DG.Tweening.Sequence sequence = DOTween.Sequence();
		sequence.AppendInterval(0.1f);
		sequence.Append(ChatContainer.transform.DOLocalMoveX(ChatContainerPosX + offsetX, 0.2f));
		sequence.AppendInterval(0.1f);
		// IsOpenChat is read again at the end of the slide. A chat reopened during the slide
		// therefore keeps its close button and enabled panel.
		sequence.AppendCallback(delegate
		{
			if (!ViewModel.IsOpenChat)
			{
				ChatCloseButton.gameObject.SetActive(false);
				ChatListPanel.enabled = false;
			}
		});
		sequence.SetId(ChatContainer);
		sequence.Play();
	}

	/// <summary>
	/// Once per whole second of GameTime.Time, it retries the chat connection when the connection
	/// is neither up nor in progress. This needs the social feature, a prior attempt (TriedConnect
	/// &gt; 0) and a second that divides evenly by ReconnectWaitTime. For example, a wait of 5
	/// checks at seconds 5, 10, 15 and so on. ReconnectWaitTime must be non-zero.
	/// </summary>
	public void Update()
	{
		if (_LastGCTime != (int)GameTime.Time)
		{
			_LastGCTime = (int)GameTime.Time;
		}
		if (GameController.Instance.IsSocialFeatureEnabled && ViewModel != null && ViewModel.ChatService != null && ViewModel.ChatService.TriedConnect > 0 && _LastTryConnectTime != (int)GameTime.Time && (int)GameTime.Time % ViewModel.ChatService.ReconnectWaitTime == 0)
		{
			if (!ViewModel.ChatService.IsConnected && !ViewModel.ChatService.IsConnecting)
			{
				Setup.RegisterSocialMediaService(null, true);
			}
			_LastTryConnectTime = (int)GameTime.Time;
		}
		// The keys below work only in the editor. Escape toggles the dev manager, X runs the
		// gain-XP command and P calls the dressup view model's OnLeave.
		if (!Application.isEditor)
		{
			return;
		}
		if (UnityEngine.Input.GetKeyUp(KeyCode.Escape))
		{
			DevSingleTon<DevManager>.Instance.visible = !DevSingleTon<DevManager>.Instance.visible;
		}
		if (UnityEngine.Input.GetKeyUp(KeyCode.X))
		{
			ViewModel.MainMenuViewModel.GainXpCommand.Execute(null);
		}
		if (UnityEngine.Input.GetKeyUp(KeyCode.P))
		{
			GameController.Instance.MainMenuViewModel.DressupViewModel.OnLeave();
		}
	}
}
