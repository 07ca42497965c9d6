/*
 * Part of the main menu view model: it opens popups with close callbacks, handles the Android back
 * key, starts low-priority bundle downloads on worker threads, and runs the boutique snapshot
 * flow. EnterBoutiqueSnapshot stores an optional callback and runs the first-open command. That
 * command hides characters, the slot panel, the menu bar, the status bar and the world overlay
 * camera, saving their earlier state in members. BoutiqueSnapshotCommand captures the screen with
 * the other cameras turned off, then switches to the preview. Confirm, cancel and save each end in
 * OnLeaveSnapshotBoutique, which puts the saved state back. The event handlers at the end pass on
 * to DoPopup.
 */
using UnityEngine;
using System;
using System.IO;
using SellaZo.Models.DB;
using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Threading;
using SellaZo.Services;
using SellaZo;
using Cirrious.CrossCore;
using EvdaFen.Services.SaveToGallery;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using EvdaFen.IO;
using System.ComponentModel;
using System.Windows.Input;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Converters;
using Vectrosity;
using PathologicalGames;


public partial class MainMenuViewModel : BaseViewModel
{
	/// <summary>
	/// The callback is copied into a local that the close lambda captures, so each unlock popup
	/// runs the callback it was opened with.
	/// </summary>
	public void ShowUnlockPopup(string name, string thumbnail, string description, bool canOrder= false, bool canWear = false, Action cb = null)
	{
		var onUnlockPanelClosedCallback = cb;
		
		var viewModelParams = new UnlockPopupViewModel.Parameters
		{
			Name = name,
			Thumbnail = thumbnail,
			Description = description,
			CanOrderItem = canOrder,
			CanWearItem = canWear,
		};
		
		// The closed lambda ignores its result argument t and only runs the stored callback, if
		// there is one.
		ShowViewModel<UnlockPopupViewModel>(viewModelParams, onClosed: t =>
		{
			if (onUnlockPanelClosedCallback != null)
				onUnlockPanelClosedCallback();
		});
	}

	public void ShowRequirementNotMetPopup(Action cb = null)
	{
		// The callback goes into a shared member, so a second call before the first popup closes
		// replaces it, and both closes then run the newer callback.
		_onRequirementNotMetPanelClosedCallback = cb;
		ShowViewModel<RequirementNotMetPanelViewModel>(onClosed: t =>
		{
			if (_onRequirementNotMetPanelClosedCallback != null)
				_onRequirementNotMetPanelClosedCallback();
		});
	}

	public void ShowContestIndicatorPopup(Action cb = null)
	{
		// The callback is only stored here and this method does not invoke it; the contest details
		// command runs with a null parameter.
		_onContestIndicatorClosedCallback = cb;

		this.StatusBar.ContestIndicatorViewModel.ShowContestDetailsCommand.Execute(null);
	}

	public void ShowBuyCapacityPopup(int furnitureTypeId, Action cb = null)
	{
		_onCapacityPopupClosedCallback = cb;
		var viewModelParams = new BuyCapacityPopupViewModel.Parameters
		{
			FurnitureTypeId = furnitureTypeId
		};
		ShowViewModel<BuyCapacityPopupViewModel>(viewModelParams, onClosed:  t => 
		{
			if (_onCapacityPopupClosedCallback != null)
				_onCapacityPopupClosedCallback();
		});
	}

	/// <summary>
	/// Passes straight through to ShowAlert, so callers outside the view model can raise alerts
	/// with optional confirm and cancel actions.
	/// </summary>
	public void HackShowAlert(Alert alert, Action confrim = null, Action cancell = null)
	{
		ShowAlert(alert, confrim, cancell);
	}

	// Handle Android Back
	public void AndroidBack()
	{
		// In the Normal state one back press closes at most one thing, in this order: the boost
		// toggle, the open chat, nothing while the VIP level-up is showing, then the slot panel.
		// In Decorate with the buy-capacity popup open the press is ignored. Any other state,
		// including Decorate without that popup, falls back to OnTapScreen.
		if (_state == SellaZo.Services.MainState.Normal)
		{
			if (EnableBoostToggle)
			{
				EnableBoostToggle = false;

			}
			else if (GameController.Instance.StatusBarViewModel.IsOpenChat)
			{
				GameController.Instance.StatusBarViewModel.IsOpenChat = false;
			}
			else if (GameController.Instance.IsVipLevelupShowing)
			{
				// donothing
			}
			else if (SlotPanel.IsShow)
				SlotPanel.IsShow = false;
		}
		else if (_state == SellaZo.Services.MainState.Decorate && BuyCapacityPopupViewModel.IsShowing)
		{ /* do nothing */ }
		else
			OnTapScreen();
	}
	
	/// <summary>
	/// The optional parameters match a PropertyChanged handler, so this can be subscribed to that
	/// event or called with no arguments; it does nothing until the contest service reports ready.
	/// </summary>
	void _triggerContestBundleDownload(object sender = null, PropertyChangedEventArgs e = null)
	{
		if (GameController.Instance.ContestService.IsContestServiceReady)
		{
			// The download runs on a named worker thread at the lowest priority, and the user
			// level is read on that thread when it runs.
			ThreadService.StartThread("ContestService", () =>
			{
				GameController.Instance.OmgBundleUpdateService.EnterGameDownloadContests(UserDataService.UserData.UserLevel);
			}, WorkItemPriority.Lowest);
		}
	}

	void _triggerSpecialDealBundleDownload()
	{	
		// Runs only when early deals are shown; a null UnlockEarlyDealIds downloads every deal
		// bundle, otherwise only the early-unlock bundle.
		if (GameController.Instance.ShowAllDealEarlyForReview)
		{
			ThreadService.StartThread("SpecialDeal", () =>
        	{
				if (GameController.Instance.UnlockEarlyDealIds == null)
				{
            		GameController.Instance.OmgBundleUpdateService.DownloadwAllDealBundle();
				}
				else
				{
					GameController.Instance.OmgBundleUpdateService.DownloadwUnlockEarlyDealBundle();
				}
        	}, WorkItemPriority.Lowest);
		}

	}

	#region Take Shot
	public ISaveToGalleryService GalleryService
	{
		get
		{
			// Resolved from the Mvx IoC container on first access and cached for later calls.
			if (_galleryService == null)
				_galleryService = Mvx.Resolve<EvdaFen.Services.SaveToGallery.ISaveToGalleryService>();
			return _galleryService;
		}
	}

	public bool ShowTakeBoutiqueSnapShot
	{
		get {
			return _showTakeBoutiqueSnapShot;
		}
		set {
			_showTakeBoutiqueSnapShot = value;
			RaisePropertyChanged(() => ShowTakeBoutiqueSnapShot);
		}
	}

	public bool ShowBoutiqueSnapshotPreview
	{
		get
		{
			return _showBoutiqueSnapshotPreview;
		}
		set
		{
			_showBoutiqueSnapshotPreview = value;
			RaisePropertyChanged(() => ShowBoutiqueSnapshotPreview);
		}
	}

	/// <summary>
	/// The getter reads club membership each time; the setter ignores its value and only raises
	/// PropertyChanged so bindings read HasClub again.
	/// </summary>
	public bool ShowShareBoutiqueSnapshotButton 
	{
		get
		{
			return DynamoDBService.MyUserProfile.HasClub;
		}
		set
		{
			RaisePropertyChanged(() => ShowShareBoutiqueSnapshotButton);
		}
	}

	public Rect BoutiqueSnapshotRect
	{
		get { 
			// Covers the whole screen in pixels, e.g. a 1080x1920 screen gives the rect (0, 0,
			// 1080, 1920).
			return new Rect(0f, 0f, Screen.width, Screen.height);
		}
	}

	/// <summary>
	/// Disable all cameras except the screen capture camera, return then for restoration
	/// </summary>
	/// <returns> a function that get executed when to restore previous settings </returns>
	Action HideAllOtherCameras()
	{
		var currentCamera = GameController.Instance.ScreenCapturer.GetComponent<Camera>();
		
		var enableStates = new Dictionary<Camera, bool>();
		var clearFlags = CameraClearFlags.SolidColor;
		var backgroundColor = new Color(0f, 0f, 0f, 1f);
		
		// Every listed camera's enabled flag is recorded. The capture camera stays on, but its old
		// clear flags and background are kept in locals for the restore closure.
		foreach (var cam in Camera.allCameras)
		{
			if (cam != currentCamera)
			{
				enableStates[cam] = cam.enabled;
				cam.enabled = false;
			}
			else
			{
				enableStates[cam] = cam.enabled;
				clearFlags = cam.clearFlags;
				backgroundColor = cam.backgroundColor;
				cam.clearFlags = CameraClearFlags.SolidColor;
				// A solid clear with alpha 0 makes the capture camera clear to fully transparent
				// black.
				cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
			}
		}

		// The closure turns the other cameras back on or off as they were and gives the capture
		// camera back its clear settings; it is called once from whichever capture callback fires.
		return () =>
		{
			foreach (var esEntry in enableStates)
			{
				var cam = esEntry.Key;
				if (cam != currentCamera)
					cam.enabled = esEntry.Value;
				else
				{
					cam.clearFlags = clearFlags;
					cam.backgroundColor = backgroundColor;
				}
					
			}
		};
	}

	/// <summary>
	/// The slot panel visibility, status bar type and overlay camera state saved here are what
	/// OnLeaveSnapshotBoutique restores. Entering twice without leaving would save the already
	/// hidden state.
	/// </summary>
	void OnEnterSnapshotBoutique(BoutiqueSnapshotMode mode)
	{
		CurrentBoutiqueSnapshotMode = mode;

		GameController.Instance.CharacterService.ShowCharacters(false);

		GameController.Instance.FurnitureService.CanSelectFurniture = false;
		
		GameController.Instance.SetSnapCamera(true);
		
		_slotBarIsActive = SlotPanel.IsShow;
		SlotPanel.IsShow = false;
		SlotPanel.CanHide = false;

		ShowMainMenuBar = false;

		prevBarType = GameController.Instance.StatusBarViewModel.CurrentStatusBarType;

		GameController.Instance.StatusBarViewModel.SetStatus(StatusBarViewModel.StatusBarType.None);
		GameController.Instance.CanClickToClose = false;

		// Needs an object tagged WorldOverlayCamera with a Camera component; otherwise the lookup
		// chain fails before the panel opens.
		Camera worldOverlay = GameObject.FindGameObjectWithTag("WorldOverlayCamera").GetComponent<Camera>();
		beforeEnterSnapshotBoutiqueWorldOverlayCamera = worldOverlay.enabled;
		worldOverlay.enabled = false;

		// Entry ends by showing the capture panel with the preview hidden.
		OpenTakeBoutiqueSnapshotPanelCommand.Execute(null);
	}

	void OnLeaveSnapshotBoutique()
	{
		CurrentBoutiqueSnapshotMode = BoutiqueSnapshotMode.Null;
		_currentBoutiqueSnapshotCallback = null;

		GameController.Instance.FurnitureService.CanSelectFurniture = true;
		GameController.Instance.SetSnapCamera(false);

		SlotPanel.IsShow = _slotBarIsActive;
		SlotPanel.CanHide = true;
		ShowMainMenuBar = true;

		GameController.Instance.StatusBarViewModel.SetStatus(prevBarType);

		GameController.Instance.CanClickToClose = true;

		Camera worldOverlay = GameObject.FindGameObjectWithTag("WorldOverlayCamera").GetComponent<Camera>();
		worldOverlay.enabled = beforeEnterSnapshotBoutiqueWorldOverlayCamera;
	}

	public ICommand FirstOpenTakeBoutiqueSnapshotPanelAndHideUICommand
	{
		get
		{
			// Created on first access and cached; the generic MvxCommand takes the mode as its
			// parameter.
			return _firstOpenTakeBoutiqueSnapshotPanelAndHideUICommand ??
				(_firstOpenTakeBoutiqueSnapshotPanelAndHideUICommand = new MvxCommand<BoutiqueSnapshotMode>(mode =>
				{
				OnEnterSnapshotBoutique(mode);
			}));
		}
	}
	
	public ICommand OpenTakeBoutiqueSnapshotPanelCommand
	{
		get
		{
			return _openTakeBoutiqueSnapshotPanelCommand ??
				(_openTakeBoutiqueSnapshotPanelCommand = new MvxCommand(() =>
				{
					// The two panel flags are set as a pair so that only the capture panel is
					// shown.
					ShowBoutiqueSnapshotPreview = false;
					ShowTakeBoutiqueSnapShot = true;
				}));
		}
	}
	
	public ICommand OpenBoutiqueSnapshotPreviewCommand
	{
		get
		{
			return _openBoutiqueSnapshotPreviewCommand ??
				(_openBoutiqueSnapshotPreviewCommand = new MvxCommand(() =>
				{
					// Switches to the preview, hiding the capture panel.
					ShowTakeBoutiqueSnapShot = false;
					ShowBoutiqueSnapshotPreview = true;
				}));
		}
	}
	
	public ICommand CancelTakeBoutiqueSnapshotPanelCommand
	{
		get
		{
			return _cancelTakeBoutiqueSnapshotPanelCommand ?? 
				(_cancelTakeBoutiqueSnapshotPanelCommand = new MvxCommand(() =>
				{
				// Cancel hides both panels and leaves snapshot mode, which also drops the stored
				// callback; the texture is left as it is.
				ShowBoutiqueSnapshotPreview = false;
				ShowTakeBoutiqueSnapShot = false;
				OnLeaveSnapshotBoutique();
			}));
		}
	}

	public Texture2D BoutiqueSnapshotTexture
	{
		get
		{
			return _boutiqueSnapshotTexture;
		}
		set
		{
			_boutiqueSnapshotTexture = value;
			RaisePropertyChanged(() => BoutiqueSnapshotTexture);
		}
	}

	public ICommand BoutiqueSnapshotCommand
	{
		get
		{
			return _boutiqueSnapshotCommand ?? 
				(_boutiqueSnapshotCommand = new MvxCommand(() =>
				{
					// before take screenshot, disable all cameras except the screen shot camera
					// Because ScreenCapturer has a bug in drawing, if the target camera eclipse by GameObjects with no clear flag, it will draw a brown background.
					// so here we disable all other cameras before take screenshot.
					var restoreCameras = HideAllOtherCameras();
					// Both the success and failure callbacks restore the cameras first, so the
					// scene comes back either way; on success the texture is stored before the
					// preview opens so the preview can bind to it.
					GameController.Instance.ScreenCapturer.CaptureScreen(BoutiqueSnapshotRect, tex =>
                    {
						restoreCameras();
						BoutiqueSnapshotTexture = tex;
						OpenBoutiqueSnapshotPreviewCommand.Execute(null);
					}, () =>
                    {
						restoreCameras();
						this.ShowAlert(AlertFactory.Create("Snapshot fail", "Snapshot fail", false, "Okay"));
					});
                }));
		}
	}

	public ICommand ShareBoutiqueSnapshotCommand
	{
		get
		{
			return _shareBoutiqueSnapshotCommand ??
				(_shareBoutiqueSnapshotCommand = new MvxCommand(() =>
				{
					// Sharing needs a captured texture and the advice panel; otherwise the command
					// does nothing.
					if (BoutiqueSnapshotTexture != null && AskForAdvice != null)
					{						
						AskForAdvice.DefaultText = "Like this boutique?";

						// Contest Boutique custom text.
						if (GameController.Instance.StatusBarViewModel.ContestIndicatorViewModel.ActiveContestId != 0)
						{
							Contest contest = GameController.Instance.ContestService.GetContest(GameController.Instance.StatusBarViewModel.ContestIndicatorViewModel.ActiveContestId);
							if (contest != null && contest.IsBoutiqueContest)
							{
								AskForAdvice.DefaultText = string.Format("Like this boutique for {0}?", contest.Title);
							}
						}
						
						AskForAdvice.DefaultBtnText = string.Format("Share to {0}", ClubService.MyClubInfo.ClubDisplayName);
						// Sending from the advice panel calls OnSendAdvice, which uploads the
						// current texture.
						AskForAdvice.OnSendAdvice = OnSendAdvice;

						AskForAdvice.Enabled = true;
					}
				}));
		}
	}

	/// <summary>
	/// Hides the advice panel and uploads the texture, using the current UnbiasedTime as the
	/// timestamp argument. On success the URL is passed on as the original path with an empty
	/// thumbnail path; on failure a network alert is shown with an empty confirm action.
	/// </summary>
	void OnSendAdvice(string advice)
	{
		GameController.Instance.MainMenuViewModel.AskForAdvice.Enabled = false;
		
		string UTCtimeStamp = UnbiasedTime.Instance.Now(false).ToString();

		GameController.Instance.ContestService.UploadImage(BoutiqueSnapshotTexture, UTCtimeStamp, false, (success, url) =>
        {
			if (success)
			{
				OnSendAdviceFinish(LoadingStatus.SUCCESS, url, string.Empty);
			}
			else
			{
				ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty), () =>
                {
				}, null);
			}
		});
	}

	/// <summary>
	/// The share parameter joins the final text, original path and thumbnail path with ";;", e.g.
	/// text "Nice", path "u" and an empty thumbnail give "Nice;;u;;".
	/// </summary>
	void OnSendAdviceFinish(LoadingStatus status, string orgPath,string thumbPath)
	{
		if (status == LoadingStatus.SUCCESS)
		{
			ShowAlert(AlertFactory.CreateCustomAlert("SUBMITTED", string.Empty), null);

			GameController.Instance.StatusBarViewModel.ShareBoutiqueCommand.Execute(GameController.Instance.MainMenuViewModel.AskForAdvice.FinalText + ";;" + orgPath + ";;" + thumbPath);
		}
		else
		{
			ShowAlert(AlertFactory.CreateCustomAlert("Upload failed", "Pleade try again later..."), null);
		}
	}

	public ICommand SaveBoutiqueSnapshotCommand
	{
		get
		{
			return _saveBoutiqueSnapshotCommand ??
				(_saveBoutiqueSnapshotCommand = new MvxCommand(() =>
				{
					// After the saved alert is confirmed, the texture is cleared, snapshot mode is
					// left, and quest progress is reported for the current boutique.
					SaveToGallery(onCaptured: () =>
                    {
						this.ShowAlert(AlertFactory.CreateBoutiqueSnapshotSavedAlert(), () =>
                        {
							BoutiqueSnapshotTexture = null;
							CancelTakeBoutiqueSnapshotPanelCommand.Execute(null);

							GameController.Instance.QuestService.TakeSnapshotBoutique(GameController.Instance.CurrentBoutiqueId);
						});
					}, onCaptureFail: () =>
                    {
						this.ShowAlert(AlertFactory.Create("Snapshot fail", "Snapshot fail", false, "Okay"));
					});
				}));
		}
	}

	/// <summary>
	/// Saves to gallery.
	/// </summary>
	/// <param name="onCaptured">Called when the snapshot was saved.</param>
	/// <param name="onCaptureFail">Called when the snapshot could not be saved.</param>
	void SaveToGallery(System.Action onCaptured = null, System.Action onCaptureFail = null)
	{
		// A null texture goes straight to the fail callback. Otherwise the PNG bytes are written
		// to a temporary path named by milliseconds since DateTime.MinValue and handed to the
		// gallery service.
		if (BoutiqueSnapshotTexture != null)
		{
			try
			{
				byte[] bytes = BoutiqueSnapshotTexture.EncodeToPNG();
				string path = StoragePath.Instance.GetTemporaryPath(string.Format("BoutiqueSnapshot_{0}.jpg", System.DateTime.UtcNow.Subtract(System.DateTime.MinValue).TotalMilliseconds));
				File.WriteAllBytes(path, bytes);
				GalleryService.SaveImageToPhotoAlbum(path);
				if (onCaptured != null)
					onCaptured();
			}
			catch (Exception)
			{
				if (onCaptureFail != null)
					onCaptureFail();
			}
		}
		else
		{
			if (onCaptureFail != null)
				onCaptureFail();
		}
	}
	#endregion

	public enum BoutiqueSnapshotMode
	{
		/// <summary>
		/// Null means the snapshot flow is not active; OnLeaveSnapshotBoutique sets it.
		/// </summary>
		Null,
		Normal,
		Quest,
	}

	public enum TabIndex
	{
		TAB_INDEX_ORDER,
		TAB_INDEX_DECORATE,
		TAB_INDEX_DRESSUP,
		TAB_INDEX_CONTEST,
		TAB_INDEX_MAP,
		TAB_INDEX_BOOST_TIPS,
		TAB_INDEX_BOOST_SOLDOUT,
		/// <summary>
		/// As the last member, TAB_INDEX_MAX has the value 7, the count of entries before it.
		/// </summary>
		TAB_INDEX_MAX,
	}

	public BoutiqueSnapshotMode CurrentBoutiqueSnapshotMode
	{
		get 
		{
			return _currentBoutiqueSnapshotMode;
		}
		set
		{
			_currentBoutiqueSnapshotMode = value;
			RaisePropertyChanged(() => CurrentBoutiqueSnapshotMode);
		}
	}

	public void EnterBoutiqueSnapshot(BoutiqueSnapshotMode mode = BoutiqueSnapshotMode.Normal, Action<Texture2D> callback = null)
	{
		// The callback is stored before the command runs; it later receives the confirmed texture.
		_currentBoutiqueSnapshotCallback = callback;
		FirstOpenTakeBoutiqueSnapshotPanelAndHideUICommand.Execute(mode);
	}

	public void OnBoutiqueSnapshotConfirmed()
	{
		ShowBoutiqueSnapshotPreview = false;
		ShowTakeBoutiqueSnapShot = false;
		// The callback and the quest report need a texture, but leaving always runs. Leaving
		// clears the callback, so it fires at most once per entry.
		if (BoutiqueSnapshotTexture != null)
		{
			if (_currentBoutiqueSnapshotCallback != null)
				_currentBoutiqueSnapshotCallback(BoutiqueSnapshotTexture);
			GameController.Instance.QuestService.TakeSnapshotBoutique(GameController.Instance.CurrentBoutiqueId);
		}
		OnLeaveSnapshotBoutique();
	}

	public ICommand OkBoutiqueSnapshotCommand
	{
		get
		{
			return _okBoutiqueSnapshotCommand ?? 
				(_okBoutiqueSnapshotCommand = new MvxCommand(() =>
				{
					OnBoutiqueSnapshotConfirmed();
				}));
		}
	}
	#region Events handler
	void LevelUp(object t)
	{
		ShowAdsAfterGoNormalState = true;

		// Records the level reached and flags ads for the next return to the normal state before
		// running the popup queue.
		lastLevelUp = (int)UserDataService.UserData.UserLevel;
		DoPopup();
	}
	
	void ItemReceived(object t)
	{
		ShowAdsAfterGoNormalState = true;
		DoPopup();
	}
	
	void SentItemReceived(object t)
	{
		DoPopup();
	}
	
	void NotifyFriendsReceived(object t)
	{
		DoPopup();
	}

	void CrossPromo(object t)
	{

		 // DoPopup waits until the cross-promo service calls back from its data check.
		 CrossPromoService.CheckHaveFinishData (() =>
		                               {
												DoPopup();
				});
	}
	
	void Inbox(object t)
    {
		DoPopup();
    }

	void Unlock (object t)
	{
		DoPopup();
	}

	void ChallengeCompleted(object t)
	{
		DoPopup();
	}

	void RateMe(object t)
	{
		DoPopup();
	}

	void VipLevelUp(object t)
	{
		DoPopup();
	}

	void ContestResult(object t)
	{
		DoPopup();
	}

	void GemStoreAutoPopup(object t)
	{
		DoPopup();
	}

	void VipIntroductionPopup(object t)
	{
		DoPopup();
	}

	void ContestStartedPopup(object IsGoContest)
	{
		TryShowContestStartedPopup();
		// The payload is unboxed as a bool, so it must be a boxed bool. The contest-started popup
		// is tried every time, and the queue only goes on when the payload is false.
		if (!(bool)IsGoContest)
			DoPopup();
	}

	void ShowMallGetCoinAlert(object t)
	{
		// A non-null payload is passed to DoPopup as its string form; null uses the overload with
		// no argument.
		if(t != null)
			DoPopup(t.ToString());
		else
			DoPopup();
	}

	void ShowMallGetGemAlert(object t)
	{
		if (t != null)
			DoPopup(t.ToString());
		else
			DoPopup();
	}

	void ShowMallGetItemAlert(object t)
	{
		if(t != null)
			DoPopup(t.ToString());
		else
			DoPopup();
	}

	void ShowMallIndicator(object t)
	{
		if(t != null)
			DoPopup(t.ToString());
		else
			DoPopup();
	}

	void ShowMallItemDetail(object t)
	{
		if(t != null)
			DoPopup(t.ToString());
		else
			DoPopup();
	}
	
	void ExchangeCoin(object t)
	{
		DoPopup();
	}
	
	void AbTestingPopup(object t)
	{
		DoPopup();
	}

	void TriggerPopup(object t)
	{
		DoPopup();
	}
	
	/// <summary>
	/// This handler and VipReward take no payload, unlike the object-parameter handlers above.
	/// </summary>
	void OperationEveryday()
	{
		DoPopup();
	}
	
	void VipReward()
	{
		DoPopup();
	}

	#endregion
}
