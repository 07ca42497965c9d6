/*
 * Builds and drives the main game screen. It clones a menu-bar prefab, moves its top-right bar
 * under MenuBarRoot, creates seven tab controllers and binds the widgets to MainMenuViewModel
 * through one fluent binding set that is applied once. Weak property subscriptions cover what the
 * bindings do not: the snapshot texture and mode, the booster timers, the boost toggle, menu-bar
 * visibility, quest state and level changes. When a tab is selected or cleared,
 * OnViewControllerSelected hides or restores the menu buttons and sets the status bar's depth.
 * Every handler reads _menuBarInstance and ViewModel, so ViewDidLoad must run before any of them
 * fires.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

using EvdaFen.Simulation;
using SellaZo.Models;
using SellaZo.Models.DB;
using SellaZo.Models.Document;
using SellaZo.Models.Document.UI;
using SellaZo.Services;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using UIKit;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.WeakSubscription;
using System.ComponentModel;


namespace SellaZo.Models.Document.UI
{
	[MvxUnityView("Views/UI/VIPMainMenuView")]
	public class MainMenuView : BaseTabBarViewController<MainMenuViewModel>
	{
		/// <summary>
		/// Parent for the cloned top-right menu bar. Its anchors are refreshed on appear and after
		/// each tab change, because the bar is reparented and toggled at runtime.
		/// </summary>
		public UIWidget MenuBarRoot;

		/// <summary>
		/// Prefab cloned once in ViewDidLoad. _menuBarInstance holds that clone, and every handler
		/// below works on it.
		/// </summary>
		public MenuBarContainer MenuBarContainerPrefabB;
		private MenuBarContainer _menuBarInstance;

		public SlotPanelView SlotPanel;
		public StatusBarView StatusBarView;

		/// <summary>
		/// The cheat label is bound to UserData.IsCheating, and the cross-promo reset button is
		/// hidden at load.
		/// </summary>
		public UILabel ToggleCheatLabel;
		public UIButton ToggleCheatButton;
		public UIButton BtnResetCrossPromo;
		/// <summary>
		/// Taken from GameController at load rather than assigned in the Inspector.
		/// </summary>
		private AskForAdviceView AskForAdviceView;
		private ProfilePanelView ProfilePanelView;

		public override void ViewDidAppear(bool animated)
		{
			base.ViewDidAppear (animated);
			// Re-evaluates widget anchors once the view is shown, so the reparented bar lines up
			// with the final layout.
			this.MenuBarRoot.UpdateAnchors ();
		}

		/// <summary>
		/// Header only groups these fields in the Unity Inspector and has no effect at runtime.
		/// </summary>
		[HeaderAttribute("Snapshot boutique")]
		public UIPanel TakeBoutiqueSnapshotPanel;
		[HeaderAttribute("Snapshot boutique")]
		public UIPanel ShowBoutiqueSnapshotPreviewPanel;

		public UIButton TakeSnapshotBackButton;
		public UIButton TakeBoutiqueSnapshotButton;
		public UIButton SaveBoutiqueSnapshotButton;
		public UIButton CancelBoutiqueSnapshotButton;
		public UIButton ShareBoutiqueSnapshotButton;
		public UIButton OkBoutiqueSnapshotButton;
		public UITexture SnapshotBoutiqueTexture;

		protected override void ViewDidLoad()
		{
			base.ViewDidLoad ();
			
			// The clone is created before the view-model check, so it exists even when loading
			// stops early. In that case no tabs, bindings or subscriptions are set up.
			_menuBarInstance = GameObject.Instantiate(MenuBarContainerPrefabB.gameObject).GetComponent<MenuBarContainer>();

			if (this.ViewModel == null)
			{
				return;
			}

			// Only TopRightMenuBar is moved under MenuBarRoot. The scale and position reset below
			// apply to the container clone itself.
			_menuBarInstance.TopRightMenuBar.transform.parent = MenuBarRoot.transform;
			_menuBarInstance.transform.localScale = Vector3.one;
			_menuBarInstance.transform.localPosition = Vector3.zero;

			// Tabs must exist before SelectedIndex is bound, so that the bound index addresses the
			// seven controllers InitTab creates.
			InitTab ();

			var bindingSet = this.CreateBindingSet<MainMenuView, MainMenuViewModel>();

			bindingSet.Bind(this).For(s => s.SelectedIndex).To(vm => vm.SelectedIndex);

			// Setting DataContext on a child view hands it the matching sub view model for its own
			// bindings.
			bindingSet.Bind(SlotPanel).For(s => s.DataContext).To(vm => vm.SlotPanel);

			//left boutiquesnapshot buttons
			bindingSet.Bind(this.TakeBoutiqueSnapshotButton).To(vm => vm.BoutiqueSnapshotCommand);
			bindingSet.Bind(this.TakeSnapshotBackButton).To(vm => vm.CancelTakeBoutiqueSnapshotPanelCommand);

			//right boutiquesnapshot buttons
			bindingSet.Bind(this.CancelBoutiqueSnapshotButton).To(vm => vm.OpenTakeBoutiqueSnapshotPanelCommand);
			bindingSet.Bind(this.SaveBoutiqueSnapshotButton).To(vm => vm.SaveBoutiqueSnapshotCommand);
			bindingSet.Bind(this.OkBoutiqueSnapshotButton).To(vm => vm.OkBoutiqueSnapshotCommand);
			bindingSet.Bind(this.ShareBoutiqueSnapshotButton).To(vm => vm.ShareBoutiqueSnapshotCommand);
			// Binding to "active" drives the GameObject's active state from the boolean view-model
			// property.
			bindingSet.Bind(this.ShowBoutiqueSnapshotPreviewPanel.gameObject).For("active").To (vm => vm.ShowBoutiqueSnapshotPreview);
			bindingSet.Bind(this.TakeBoutiqueSnapshotPanel.gameObject).For("active").To(vm => vm.ShowTakeBoutiqueSnapShot);

			//snapshot raw image
			this.AddDisposable(this.ViewModel.WeakSubscribe(() => this.ViewModel.BoutiqueSnapshotTexture, OnBoutiqueSnapshotTextureChanged));
			this.AddDisposable(this.ViewModel.WeakSubscribe(() => this.ViewModel.CurrentBoutiqueSnapshotMode, OnCurrentBoutiqueSnapshotModeChanged));

			this.AskForAdviceView = GameController.Instance.AskForAdviceViewObject;
			bindingSet.Bind(this.AskForAdviceView).For(s => s.DataContext).To(vm => vm.AskForAdvice);

			bindingSet.Bind(this.StatusBarView).For(s => s.DataContext).To(vm => vm.StatusBar);

			//MenuBar
			bindingSet.Bind(this._menuBarInstance.ProfileButton).To(vm => vm.ShowProfileCommand);

			// A strong event subscription, removed again in Dispose. The handler is then called
			// once with the current picture so the initial state matches.
			this.ViewModel.FacebookService.OnProfilePicChanged += OnProfilePicChanged;
			this.OnProfilePicChanged(this.ViewModel.FacebookService.ProfilePic);

			// The share button starts off and is switched per tab in OnViewControllerSelected.
			GameController.Instance.StatusBarViewModel.SetShareBoutiqueBtn(false);

            // ReadySlotCount feeds both the animated button and its label. StringFormat with "{0}"
            // turns the count into text.
            bindingSet.Bind(_menuBarInstance.OrderButtonContainer.AnimatedOrderButton).For(b => b.ReadyCount).To(vm => vm.SlotPanel.ReadySlotCount);
            bindingSet.Bind(_menuBarInstance.OrderButtonContainer.CatalogIndicatorLabel).To(vm => vm.SlotPanel.ReadySlotCount).WithConversion(Converters.StringFormat, "{0}");

            bindingSet.Bind(_menuBarInstance.ContestButtonContainer.AnimatedMapButton).For(b => b.ReadyCount).To(vm => vm.ReadyContestCount);
			bindingSet.Bind(_menuBarInstance.ContestButtonContainer.MapIndicatorLabel).To(vm => vm.ReadyContestCount).WithConversion(Converters.StringFormat, "{0}");

            BtnResetCrossPromo.gameObject.SetActive(false);

			bindingSet.Bind(ToggleCheatLabel.gameObject).To(vm => vm.UserDataService.UserData.IsCheating);

			// TabCommand parameters are tab indexes and must match the slots filled in InitTab: 0
			// order, 1 decorate, 3 contest, 4 map, 5 tips boost, 6 sold-out boost.
			bindingSet.Bind(_menuBarInstance.OrderButtonContainer.Button).To(vm => vm.TabCommand).CommandParameter(0);
			bindingSet.Bind(_menuBarInstance.DecorateButton).To(vm => vm.TabCommand).CommandParameter(1);
			bindingSet.Bind(_menuBarInstance.BoostTipsButton).To(vm => vm.TabCommand).CommandParameter(5);
			bindingSet.Bind(_menuBarInstance.BoostSoldoutTimeButton).To(vm => vm.TabCommand).CommandParameter(6);
			// The converter parameter 2 is passed through to BoosterTimerTextConverter unchanged.
			bindingSet.Bind(_menuBarInstance.BoostTipsTimeText).To(vm => vm.UserDataService.TipsBoosterRemainTime).WithConversion(Converters.BoosterTimerTextConverter, 2);
			bindingSet.Bind(_menuBarInstance.BoostSoldoutTimeText).To(vm => vm.UserDataService.SoldOutBoosterRemainTime).WithConversion(Converters.BoosterTimerTextConverter, 2);

			// All three properties share one handler, which recomputes the whole boost indicator
			// from current values and ignores its arguments.
			this.AddDisposable(this.ViewModel.UserDataService.WeakSubscribe(() => this.ViewModel.UserDataService.TipsBoosterRemainTime, OnBoosterRemainTimeChanged));

			this.AddDisposable(this.ViewModel.UserDataService.WeakSubscribe(() => this.ViewModel.UserDataService.SoldOutBoosterRemainTime, OnBoosterRemainTimeChanged));

			this.AddDisposable(this.ViewModel.UserDataService.WeakSubscribe(() => this.ViewModel.UserDataService.RewardedVideoAvailble, OnBoosterRemainTimeChanged));

			this.AddDisposable(this.ViewModel.WeakSubscribe(() => this.ViewModel.EnableBoostToggle, OnEnableBoostToggleChanged));

			// Wrapped in a lambda because OnShowMainMenuBarChanged takes no event arguments.
			this.AddDisposable(this.ViewModel.WeakSubscribe(() => this.ViewModel.ShowMainMenuBar, (s, e) => {
				
				OnShowMainMenuBarChanged ();

			}));

			bindingSet.Bind(_menuBarInstance.SettingsButton).To(vm => vm.ShowSettingsCommand);
			bindingSet.Bind(_menuBarInstance.AnimatedQuestButton.Button).To(vm => vm.ShowQuestCommand);
			bindingSet.Bind(_menuBarInstance.GoogleButton).To(vm => vm.ShowGoogleCommand);
			bindingSet.Bind(_menuBarInstance.ContestButton).To(vm => vm.TabCommand).CommandParameter(3);
			// The button becomes active once the user level reaches ContestUnlockLevel. That
			// threshold is read once here as the converter parameter, so later changes to it are
			// not picked up.
			bindingSet.Bind(_menuBarInstance.ContestButton.gameObject).For("active").To(vm => vm.UserDataService.UserData.UserLevel)
				.WithConversion(Converters.GreaterThanOrEqualTo, ViewModel.UserDataService.ContestUnlockLevel);

			bindingSet.Bind(_menuBarInstance.MapButtonContainer.AnimatedMapButton).For(b => b.ReadyCount).To(vm => vm.MultiBoutiquesPanelViewModel.TotalReadyCount);
			bindingSet.Bind(_menuBarInstance.MapButtonContainer.MapIndicatorLabel).To(vm => vm.MultiBoutiquesPanelViewModel.TotalReadyCount).WithConversion(Converters.StringFormat, "{0}");
			bindingSet.Bind(_menuBarInstance.MapButtonContainer.Button).To(vm => vm.TabCommand).CommandParameter(4);
			bindingSet.Bind(_menuBarInstance.MapButtonContainer.gameObject).For("active").To(vm => vm.UserDataService.UserData.UserLevel)
				.WithConversion(Converters.GreaterThanOrEqualTo, ViewModel.UserDataService.MapUnlockLevel);

			// When the feature is on, visibility is level-gated by a binding. When it is off, the
			// button is hidden once and nothing re-enables it here.
			if (GameController.Instance.EnableBoostTips)
			{
				bindingSet.Bind(_menuBarInstance.BoostTipsButton.gameObject).For("active").To(vm => vm.UserDataService.UserData.UserLevel)
					.WithConversion(Converters.GreaterThanOrEqualTo, GameController.Instance.BoostTipsUnlockLevel);
			}
			else
			{
				_menuBarInstance.BoostTipsButton.gameObject.SetActive(false);
			}

			if (GameController.Instance.EnableBoostSoldOut)
			{
				bindingSet.Bind(_menuBarInstance.BoostSoldoutTimeButton.gameObject).For("active").To(vm => vm.UserDataService.UserData.UserLevel)
					.WithConversion(Converters.GreaterThanOrEqualTo, GameController.Instance.BoostSoldOutUnlockLevel);
			}
			else
			{
				_menuBarInstance.BoostSoldoutTimeButton.gameObject.SetActive(false);
			}

			// The shared boost button appears if either boost feature is enabled, and in both
			// cases it is gated on BoostTipsUnlockLevel.
			if (GameController.Instance.EnableBoostTips || GameController.Instance.EnableBoostSoldOut)
			{
				bindingSet.Bind(_menuBarInstance.BoostButton.gameObject).For("active").To(vm => vm.UserDataService.UserData.UserLevel)
					.WithConversion(Converters.GreaterThanOrEqualTo, GameController.Instance.BoostTipsUnlockLevel);
			}
			else
			{
				_menuBarInstance.BoostButton.gameObject.SetActive(false);
			}

			if (GameController.Instance.HasUnlockedProfile)
			{
				bindingSet.Bind(_menuBarInstance.ProfileButton.gameObject).For("active").To(vm => vm.UserDataService.UserData.UserLevel)
					.WithConversion(Converters.GreaterThanOrEqualTo, GameController.Instance.ProfileUnlockLevel);
			}
			else
			{
				_menuBarInstance.ProfileButton.gameObject.SetActive(false);
			}

			bindingSet.Bind(_menuBarInstance.SpecialDealIndicatorView).For(s => s.DataContext).To(vm => vm.SpecialDealIndicatorViewModel);

			// Activates every binding declared on the set above. The subscriptions after this line
			// are separate and need no Apply.
			bindingSet.Apply();

			this.AddDisposable(GameController.Instance.QuestService.WeakSubscribe(() => GameController.Instance.QuestService.ShowNewQuestIndicator, OnShowQuestState));
			this.AddDisposable(this.ViewModel.UserDataService.UserData.WeakSubscribe(() => this.ViewModel.UserDataService.UserData.UserLevel, OnLevelUp));

			// Called with null arguments to sync the quest indicator now; the handler does not
			// read them.
			OnShowQuestState(null,null);

			// Screen taps from the camera controller are forwarded to the view model through
			// OnCameraTap.
			EvdaFen.Simulation.CameraController.Instance.Tap += new Gesture.EventHandler(OnCameraTap);

			// Called after Apply, so property changes the view model raises during its own load
			// reach the bound widgets.
			this.ViewModel.ViewDidLoad();

			// Adding or completing a quest re-checks the time-limit indicator, and the direct call
			// sets its first state.
			GameController.Instance.QuestService.OnQuestAdded += OnQuestChanged;
			GameController.Instance.QuestService.OnQuestCompleted += OnQuestChanged;
			OnQuestChanged(null);

			// The toggle is forced off and the flag cleared. A click only flips the flag, and
			// OnEnableBoostToggleChanged then sets the toggle's look, so the visual follows the
			// view model.
			_menuBarInstance.BoostToggle.SetOff("Boost");
			this.ViewModel.EnableBoostToggle = false;
			_menuBarInstance.BoostToggle.OnToggleButtonClick += (UIButton button) => { this.ViewModel.EnableBoostToggle = !this.ViewModel.EnableBoostToggle; };

			// Fills the boost text and dot for the current timers before any change event arrives.
			this.OnBoosterRemainTimeChanged (null, null);
		}

		private void OnBoutiqueSnapshotTextureChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {

			// The preview has a fixed height of 613, and its width follows the texture's aspect.
			// For example, a 1024x768 texture gives a ratio of about 1.333 and a width of about
			// 817.3, which the int cast truncates to 817.
			float ratio = (float)ViewModel.BoutiqueSnapshotTexture.width / (float)ViewModel.BoutiqueSnapshotTexture.height;
			float width = 613f * ratio;
			SnapshotBoutiqueTexture.width = (int)width;
			SnapshotBoutiqueTexture.mainTexture = ViewModel.BoutiqueSnapshotTexture;
		}

		private void OnCurrentBoutiqueSnapshotModeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {

			// Quest mode shows only the Ok button. Any other mode shows Save, and shows Share only
			// in Normal mode when the view model allows sharing.
			if (ViewModel.CurrentBoutiqueSnapshotMode == MainMenuViewModel.BoutiqueSnapshotMode.Quest) {
				
				SaveBoutiqueSnapshotButton.gameObject.SetActive(false);
				OkBoutiqueSnapshotButton.gameObject.SetActive(true);
				ShareBoutiqueSnapshotButton.gameObject.SetActive(false);
			} else {
				
				SaveBoutiqueSnapshotButton.gameObject.SetActive (true);
				OkBoutiqueSnapshotButton.gameObject.SetActive (false);
				ShareBoutiqueSnapshotButton.gameObject.SetActive (ViewModel.ShowShareBoutiqueSnapshotButton && ViewModel.CurrentBoutiqueSnapshotMode == MainMenuViewModel.BoutiqueSnapshotMode.Normal);
			}
		}

		private void OnShowMainMenuBarChanged(){
			_menuBarInstance.TopRightMenuBar.gameObject.SetActive (ViewModel.ShowMainMenuBar);
		}

		private void OnEnableBoostToggleChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// SetOn and SetOff receive the same "Boost" label; only the state differs.
			if (ViewModel.EnableBoostToggle) {
				_menuBarInstance.BoostToggle.SetOn ("Boost");
			} else {
				_menuBarInstance.BoostToggle.SetOff ("Boost");
			}
		}

		private void OnBoosterRemainTimeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Counts active boosters, where a remaining time of zero or less means inactive,
			// giving 0 to 2. For example, tips at 30 and sold-out at 0 give a count of 1, which
			// shows "Boost".
			int count = 0;
			count += ViewModel.UserDataService.TipsBoosterRemainTime <= 0 ? 0 : 1;
			count += ViewModel.UserDataService.SoldOutBoosterRemainTime <= 0 ? 0 : 1;

			_menuBarInstance.BoostSprite.color = Color.white;

			string boosterText = string.Empty;

			_menuBarInstance.BoostSprite.color = Color.white;
			// The dot is reset before the switch, so it stays visible only in the idle branch when
			// a rewarded video is available.
			_menuBarInstance.BoostDot.gameObject.SetActive(false);
			switch (count)
			{
			// Only reached for a count of 0. The text colour and wording depend on rewarded-video
			// availability, and the sprite is greyed when no video is available.
			default:
				boosterText = string.Format("[{0}]{1}[-]",ViewModel.UserDataService.RewardedVideoAvailble == false? "9c9ea1" : "ffffff" ,ViewModel.UserDataService.RewardedVideoAvailble == false ? "Idle" : "New Videos");
				if (ViewModel.UserDataService.RewardedVideoAvailble) {
					_menuBarInstance.BoostDot.gameObject.SetActive (true);
				} else {
					_menuBarInstance.BoostSprite.color = new Color (156f / 255f, 158f / 255f, 161f / 255f);
				}
				break;
			case 1:
				// The [rrggbb]...[-] markup colours the label text. With one booster active it
				// reads "Boost", with two "Boosts".
				boosterText = string.Format("[00FF00]{0}[-]", "Boost");
				break;
			case 2:
				boosterText = string.Format("[00FF00]{0}[-]", "Boosts");
				break;
			}

			_menuBarInstance.BoostText.text = boosterText;

		}

		private void OnQuestChanged(OmgQuest obj)
		{
			// SetActive is only called when the desired state differs from the current one.
			var showTimer = GameController.Instance.QuestService.HasTimeLimitQuestUnderOneDay();
			if(_menuBarInstance.AnimatedQuestButton.TimeImageIndicator.activeSelf != showTimer)
			{
				_menuBarInstance.AnimatedQuestButton.TimeImageIndicator.SetActive(showTimer);
			}

		}

		/// <summary>
		/// Binds coin, gem and XP widgets on the binding set passed in. These bindings take effect
		/// only if this is called before that set's Apply.
		/// </summary>
		private void BindOldUI(MvxFluentBindingDescriptionSet<MainMenuView, MainMenuViewModel> bindingSet)
		{
			bindingSet.Bind(_menuBarInstance.CoinConainer.CoinLabel).To(vm => vm.UserDataService.UserData.UserCoin);
			bindingSet.Bind(_menuBarInstance.GemConainer.GemLabel).To(vm => vm.UserDataService.UserData.UserGem);

			bindingSet.Bind(_menuBarInstance.XPContainer.LevelLabel).To(vm => vm.UserDataService.UserData.UserLevel);
			bindingSet.Bind(_menuBarInstance.XPContainer.XpLabel).To(vm => vm.XpBarLabelText);

			// OneWay so the progress bar's fill only follows XpBarProgress and never writes back.
			bindingSet.Bind(_menuBarInstance.XPContainer.XpProgressBar).For(x => x.fillAmount).To(vm => vm.XpBarProgress).OneWay();

			bindingSet.Bind(_menuBarInstance.XPContainer.XpDetailsBox.gameObject).For("active").To(vm => vm.ShowXpDetailsBox);

			bindingSet.Bind(_menuBarInstance.XPContainer.Button).To(vm => vm.GainXpCommand);
			bindingSet.Bind(_menuBarInstance.CoinConainer.Button).To(vm => vm.GainCoinsCommand);
			bindingSet.Bind(_menuBarInstance.GemConainer.Button).To(vm => vm.GainGemsCommand);

			bindingSet.Bind(_menuBarInstance.XPContainer.Button.gameObject).For("active").To(vm => vm.ShowXpContainer);
			bindingSet.Bind(_menuBarInstance.CoinConainer.Button.gameObject).For("active").To(vm => vm.ShowCoinGemContainer);
			bindingSet.Bind(_menuBarInstance.GemConainer.Button.gameObject).For("active").To(vm => vm.ShowCoinGemContainer);
		}

		private void OnProfilePicChanged(Texture2D tex)
		{
		}

		/// <summary>
		/// The indicator's visibility and its text both come from QuestService, so they are
		/// refreshed together.
		/// </summary>
		private void OnShowQuestState(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			_menuBarInstance.AnimatedQuestButton.Showing = GameController.Instance.QuestService.ShowNewQuestIndicator;
			_menuBarInstance.AnimatedQuestButton.LabelQuestState.text = GameController.Instance.QuestService.QuestStateText;
		}

		/// <summary>
		/// Any change to UserLevel refreshes the menu bar, which is where level-gated buttons
		/// change state.
		/// </summary>
		private void OnLevelUp(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			_menuBarInstance.RefreshUI();
		}

		/// <summary>
		/// Uses a fixed level of 5. OnViewControllerSelected reads it to decide whether it may
		/// touch the contest button.
		/// </summary>
		public bool ShowContestButton
		{
			get
			{
				return ViewModel.UserDataService.UserData.UserLevel >= 5;
			}
		}

		/// <summary>
		/// Uses a fixed level of 11 to gate the map button in OnViewControllerSelected.
		/// </summary>
		public bool ShowMapButton
		{
			get
			{
				return ViewModel.UserDataService.UserData.UserLevel >= 11;
			}
		}

		/// <summary>
		/// True only when the feature is enabled and the level gate is met, matching the binding
		/// condition set in ViewDidLoad.
		/// </summary>
		public bool ShowBoostSoldOutButton
		{
			get
			{
				return GameController.Instance.EnableBoostSoldOut && ViewModel.UserDataService.UserData.UserLevel >= GameController.Instance.BoostSoldOutUnlockLevel;
			}
		}

		public bool ShowBoostTipsButton
		{
			get
			{
				return GameController.Instance.EnableBoostTips && ViewModel.UserDataService.UserData.UserLevel >= GameController.Instance.BoostTipsUnlockLevel;
			}
		}

		public bool ShowProfileButton
		{
			get
			{
				return ViewModel.UserDataService.UserData.UserLevel >= GameController.Instance.ProfileUnlockLevel;
			}
		}

		private void Update()
		{
		}

		/// <summary>
		/// Unhooks the tab-selection and profile-picture handlers. The null check covers a load
		/// that returned early, where the profile handler was never attached.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			this.ViewControllerSelected -= OnViewControllerSelected;
			if (this.ViewModel != null)
				this.ViewModel.FacebookService.OnProfilePicChanged -= OnProfilePicChanged;
			base.Dispose(disposing);
		}

		private void InitTab()
		{
			// Seven slots indexed like the TabCommand parameters. Slots 5 and 6 each get their own
			// controller for BoostUpPanelViewModel, and slot 4 is filled last, which does not
			// matter because the list copies the array by position.
			var tabs = new UIViewController[7];
			tabs[0] = CreateTabFor(ViewModel.OrderViewModel);
			tabs[1] = CreateTabFor(ViewModel.DecorateViewModel);
			tabs[2] = CreateTabFor(ViewModel.DressupViewModel);
			tabs[3] = CreateTabFor(ViewModel.ContestViewModel);
			tabs[5] = CreateTabFor(ViewModel.BoostUpPanelViewModel);
			tabs[6] = CreateTabFor(ViewModel.BoostUpPanelViewModel);
			tabs[4] = CreateTabFor(ViewModel.MultiBoutiquesPanelViewModel);
			ViewControllers = new List<UIViewController>(tabs);

			ViewControllerSelected += OnViewControllerSelected;
		}

		private UIViewController CreateTabFor(IMvxViewModel viewModel)
		{
			// Each controller and its navigation wrapper start inactive and hidden, so no tab is
			// visible until the tab bar selects it.
			var ui = this.CreateViewControllerFor(viewModel) as UIViewController;
			ui.gameObject.SetActive(false);
			ui.View.Hidden = true;
			var nav = UINavigationController.Create().InitWithRootViewController(ui);
			nav.gameObject.SetActive(false);
			nav.View.Hidden = true;

			return nav;
		}

		private void OnViewControllerSelected(object sender, UITabBarSelectionEventArgs e)
		{
			// A null controller means no tab is open. All menu buttons are then restored, and
			// opening any tab hides them.
			bool isNull = e.ViewController == null;
			_menuBarInstance.OrderButtonContainer.Button.gameObject.SetActive(isNull);
			_menuBarInstance.DecorateButton.gameObject.SetActive(isNull);
            // Level-gated buttons are only touched when their gate passes, so returning from a tab
            // never reveals a locked button. For example, at level 4 the contest button is left
            // alone.
            if(this.ShowBoostTipsButton || this.ShowBoostSoldOutButton)
            {
			    _menuBarInstance.BoostButton.gameObject.SetActive(isNull);
            }
			_menuBarInstance.AnimatedQuestButton.Button.gameObject.SetActive(isNull);
			_menuBarInstance.SettingsButton.gameObject.SetActive(isNull);
            if(this.ShowContestButton)
            {
			    _menuBarInstance.ContestButton.gameObject.SetActive(isNull);
            }
            if(this.ShowMapButton)
            {
			    _menuBarInstance.MapButtonContainer.Button.gameObject.SetActive(isNull);
            }
            if(this.ShowBoostSoldOutButton)
            {
			    _menuBarInstance.BoostSoldoutTimeButton.gameObject.SetActive(isNull);
            }
            if(this.ShowBoostTipsButton)
            {
			    _menuBarInstance.BoostTipsButton.gameObject.SetActive(isNull);
            }
            if(this.ShowProfileButton)
            {
			    _menuBarInstance.ProfileButton.gameObject.SetActive(isNull);
            }
			_menuBarInstance.GoogleButton.gameObject.SetActive(isNull);
			// The top-right bar is hidden while tabs 0 to 3 are selected and shown for any other
			// index.
			_menuBarInstance.TopRightMenuBar.gameObject.SetActive (this.SelectedIndex != 3 && this.SelectedIndex != 2 && this.SelectedIndex != 1 && this.SelectedIndex != 0);
			_menuBarInstance.SpecialDealIndicatorView.OnCanShowChanged(isNull);

			// The share-boutique button is shown only on the decorate tab (index 1), only when the
			// user has a club, and only if the feature is enabled.
			if (ViewModel.VersionController.ShareBoutiqueEnabled) {
				GameController.Instance.StatusBarViewModel.SetShareBoutiqueBtn ((this.SelectedIndex == 1 && ViewModel.ClubService.HasClub));
			} else {
				GameController.Instance.StatusBarViewModel.SetShareBoutiqueBtn (false);
			}

			// With no tab open, the status bar drops to depth -8. Tabs 0 to 3 raise it to 13,
			// while tabs 4 to 6 close its popups and leave the depth as it was.
			if (isNull)
			{
				GameController.Instance.StatusBarViewModel.SetPanelDepth(-8, false);
			}
			else
			{
				switch(this.SelectedIndex)
				{
					case 3:
						GameController.Instance.StatusBarViewModel.SetPanelDepth(13, true);
						break;
					case 2:
						GameController.Instance.StatusBarViewModel.SetPanelDepth(13, true);
						break;
					case 1:
						GameController.Instance.StatusBarViewModel.SetPanelDepth(13, true);
						break;
					case 0:
						GameController.Instance.StatusBarViewModel.SetPanelDepth(13, true);
						break;
				case 4:
					GameController.Instance.StatusBarViewModel.CloseStatusBarPopups(true);
					break;
				case 5:
					GameController.Instance.StatusBarViewModel.CloseStatusBarPopups(true);
					break;
				case 6:
					GameController.Instance.StatusBarViewModel.CloseStatusBarPopups(true);
					break;
				}
			}

			// Re-anchors and refreshes the bar after the visibility changes above so its layout
			// matches the new button set.
			this.MenuBarRoot.UpdateAnchors ();

			_menuBarInstance.RefreshUI();
		}

		#region Extra View Function Below

		private void CreateSlotPanel()
		{
		}
		private void OnCameraTap(Gesture gesture)
		{
			ViewModel.OnTapScreen();
		}

		#endregion
	}
}
