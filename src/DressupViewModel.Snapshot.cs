/*
 * Drives the dressup screen's snapshot capture, saving and contest submission, the camera zoom and
 * pan levels, swipe rotation animations, and navigation from contest requirement shortcuts. Each
 * capture command sets ForShareClub and IsSnapshotDownload, calls PrepareSnapShot, releases the
 * previous textures through RemoveSnapshotTex, then captures a centered rectangle whose success
 * and failure callbacks both end in RestoreAfterSnapshot. Drag and zoom handlers change ZoomLevel
 * and PanLevel and raise change notifications, and UpdateCanSnapshot derives CanContestSnapshot
 * from the zoom level and the contest's optional zoom level. While a swipe animation plays,
 * _isPlayingSwipeAnimation keeps CanContestSnapshot false. PrepareSnapShot and
 * RestoreAfterSnapshot cast _dressupManager to CharacterDressupManager, so capture requires a
 * character dressup manager.
 */
using System;
using System.Linq;
using UnityEngine;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using DG.Tweening;
using System.Windows.Input;
using SellaZo.Services;

public partial class DressupViewModel : BaseViewModel,IDressupViewModel
{
    /// <summary>
    /// Built on first access and cached; running it only releases the snapshot textures, and
    /// SaveImageCommand runs it from both of its alert actions.
    /// </summary>
    public ICommand CancelSubmitPanelCommand
    {
        get
        {
            if (_cancelSubmitPanelCommand == null)
                _cancelSubmitPanelCommand = new MvxCommand(() =>
                {
                    RemoveSnapshotTex();
                });
            return _cancelSubmitPanelCommand;
        }
    }

    /// <summary>
    /// Only hides the submit yes/no panel and leaves the snapshot textures in place.
    /// </summary>
    public ICommand ContestCancelSubmitCommand
    {
        get
        {
            if (_contestCancelSubmitCommand == null)
                _contestCancelSubmitCommand = new MvxCommand(() =>
                {
                    ShowSubmitYesNoPanel = false;
                });

            return _contestCancelSubmitCommand;
        }
    }
    /// <summary>
    /// Raises a change notification on every set, even when the value does not change.
    /// </summary>
    public bool ShowSubmitYesNoPanel
    {
        get
        {
            return _showSubmitYesNoPanel;
        }
        set
        {
            _showSubmitYesNoPanel = value;
            RaisePropertyChanged(() => ShowSubmitYesNoPanel);
        }
    }

    /// <summary>
    /// The getter returns the backing field unchanged.
    /// </summary>
    public string ContestSubmitMessage
    {
        get { 
            string message = _contestSubmitMessage;
        
            return message; }
        set
        {
            _contestSubmitMessage = value;
            RaisePropertyChanged(() => ContestSubmitMessage);
        }
    }

    public ICommand CloseItemLockedPopupCommand
    {
        get
        {
            if (_closeItemLockedPopupCommand == null)
                _closeItemLockedPopupCommand = new MvxCommand(() =>
                {
                    ShowItemLockedPopup = false;
                });
            return _closeItemLockedPopupCommand;
        }
    }

    /// <summary>
    /// Does nothing when no locked item is set. If the user's level has reached the item's unlock
    /// level and the item is a product, it opens Design; otherwise it goes to UnlockOrBuy. Example:
    /// unlock level 5 and user level 7 on a product opens Design, while user level 3 calls
    /// UnlockOrBuy.
    /// </summary>
    public ICommand UnlockOrDesignCommand
    {
        get
        {
            if (_unlockOrDesignCommand == null)
                _unlockOrDesignCommand = new MvxCommand(() =>
                {
                    if (LockedItemDressupObject == null)
                    {
                        return;
                    }
                    UnityEngine.Debug.LogError(" unlock or design?? ");
                    var item = this.UserDataService.GetItem(LockedItemDressupObject.GetItemId());
                    Debug.Log("Product ID: " + LockedItemDressupObject.GetProductId());
                    if (LockedItemDressupObject.GetUnlockLevel() <= this.UserDataService.UserData.UserLevel
                        && LockedItemDressupObject.IsProduct())
                    {
                        // Finds the DressupObjectList entry with the same product id and casts its
                        // DressupObject to Product.
                        Design((Product)DressupObjectList.Where(x => x.DressupObject.GetProductId() == LockedItemDressupObject.GetProductId()).FirstOrDefault().DressupObject, null, TransactionPlace.DRESSUP);
                    }
                    else
                    {
                        UnlockOrBuy(LockedItemDressupObject, null, TransactionPlace.DRESSUP);
                    }

                });
            return _unlockOrDesignCommand;
        }
    }

    public bool ShowDownloadPanel
    {
        get
        {
            return _showDownloadPanel;
        }
        set
        {
            _showDownloadPanel = value;
            RaisePropertyChanged(() => ShowDownloadPanel);
        }
    }

    /// <summary>
    /// SaveImageCommand passes this flag to SaveToGallery together with both the white and the
    /// black background textures.
    /// </summary>
    public bool DownloadAsTransparent
    {
        get
        {
            return _downloadAsTransparent;
        }
        set
        {
            _downloadAsTransparent = value;
            RaisePropertyChanged(() => DownloadAsTransparent);
        }
    }

    public bool ShowSeparateLine
    {
        get
        {
            return _showSeparateLine;
        }
        set
        {
            _showSeparateLine = value;
            RaisePropertyChanged(() => ShowSeparateLine);
        }
    }
    /// <summary>
    /// Sets the download flags before PrepareSnapShot, which reads IsSnapshotDownload to choose the
    /// background. Inside a contest it captures one texture; outside a contest it captures a white
    /// background and a black background version.
    /// </summary>
    public ICommand DownloadPanelCommand
    {
        get
        {
            if (_downloadCommand == null)
                _downloadCommand = new MvxCommand(() =>
                {
                    ForShareClub = false;
                    IsSnapshotDownload = true;
                    EnableSecondSnapshotCamera = true;

                    PrepareSnapShot();

                    // Runs after PrepareSnapShot and before the capture, so textures from the
                    // previous capture are destroyed before the callbacks assign new ones.
                    RemoveSnapshotTex();

                    // Keeps the FashionSnapshotSize aspect ratio at full screen height. Example:
                    // size 3x4 and screen height 1600 give width 1200; on a 2000 wide screen the
                    // rect starts at x 400, y 0.
                    float height = Screen.height;
                    float width = ContestService.FashionSnapshotSize.x * height / ContestService.FashionSnapshotSize.y;
                    if (IsContest)
                    {
                        // The rect is centered horizontally; its y offset is always zero because
                        // height equals Screen.height.
                        GameController.Instance.OthographicScreenCapturer.CaptureScreen(new Rect((Screen.width - width) * 0.5f, (Screen.height - height) * 0.5f, width, height)
                           , (Texture2D tex) =>
                           {
                               SnapshotTex = tex;
                               RestoreAfterSnapshot();
                           }
                            , () =>
                            {
                                // The failure path also restores the camera and the indicator, and
                                // SnapshotTex stays null because RemoveSnapshotTex already cleared
                                // it.
                                RestoreAfterSnapshot();
                            });
                    }

                    else
                    {
                        // The float width and height are truncated to int for this call.
                        GameController.Instance.OrthographicCameraSetup.TakeSnapShotWith2Textures((int)width, (int)height, (Texture2D whiteBg, Texture2D blackBg) =>
                        {
                            SnapshotTex = whiteBg;
                            SnapshotWithBlackBg = blackBg;
                            RestoreAfterSnapshot();

                        }, () =>
                        {
                            RestoreAfterSnapshot();
                        });
                    }

                });
            return _downloadCommand;
        }
    }

    /// <summary>
    /// Saves the current textures and shows an alert either way. On success the alert action clears
    /// the textures and, for a character dressup, reports the snapshot quest for that character. On
    /// failure it clears the textures and reports the quest only when running in the editor.
    /// </summary>
    public ICommand SaveImageCommand
    {
        get
        {
            if (_saveImageCommand == null)
                _saveImageCommand = new MvxCommand(() =>
                {
                    GameController.Instance.ContestService.SaveToGallery(SnapshotTex, SnapshotWithBlackBg, DownloadAsTransparent, (bool success) =>
                        {

                            if (success)
                            {
                                
                                Action yesAction = () =>
                                {
                                    CancelSubmitPanelCommand.Execute(null);
                                    if (_dressupManager is CharacterDressupManager)
                                    {
                                        var characterId = ((CharacterDressupManager)_dressupManager).Character.CharacterId;
                                        GameController.Instance.QuestService.TakeSnapshotStaff(characterId);
                                    }
                                
                                };
                                ShowAlert(AlertFactory.CreateCustomAlert("Saved to Device!", "Snapshot saved to your device.\nView in Photos or another app."), yesAction);
                            }
                            else
                            {
                                Action yesAction = () =>
                                {
                                    CancelSubmitPanelCommand.Execute(null);
                                    if (Application.isEditor && _dressupManager is CharacterDressupManager)
                                    {
                                        var characterId = ((CharacterDressupManager)_dressupManager).Character.CharacterId;
                                        GameController.Instance.QuestService.TakeSnapshotStaff(characterId);
                                    }
                                };
                                ShowAlert(AlertFactory.CreateCustomAlert("Image Not Saved", "Please check app permissions or available space (most common reasons)."), yesAction);
                            }

                        });
                });
            return _saveImageCommand;
        }
    }

    /// <summary>
    /// A chain of gates, each of which ends the tap early: requirement check, locked item popup,
    /// zoom or pan reset, CanContestSnapshot, contest present, contest id match, and only then
    /// capture. When a reset runs, the user has to tap again after the animation updates
    /// CanContestSnapshot.
    /// </summary>
    public ICommand ContestSnapshotCommand
    {
        get
        {
            if (_contestSnapshotCommand == null)
                _contestSnapshotCommand = new MvxCommand(() =>
                {
                    if (!GameController.Instance.ContestRequirementService.CanSubmit())
                    {
                        // Opens the contest details when the requirements are not met, and nothing
                        // else happens on this tap.
                        ContestIndicatorViewModel.ShowContestDetailsCommand.Execute(null);
                        return;
                    }
                    if (LockedItemDressupObject != null)
                    {
                        LockedItemThumbnail = this.UserDataService.GetDressupObjectThumbnail(LockedItemDressupObject, true);
                        ShowItemLockedPopup = true;
                    }
                    else
                    {
                        // Without an optional zoom level the zoom must be 0 first; with one, the
                        // pan must be 0. Example: OptionalZoomLevel 0 and ZoomLevel 2 call
                        // ResetZoom and return.
                        if (OptionalZoomLevel == 0)
                        {
                            if (ZoomLevel != 0)
                            {
                                ResetZoom();
                                return;
                            }
                        }
                        else
                        {
                            if (PanLevel != 0)
                            {
                                ResetPan();
                                return;
                            }
                        }
                        // False while a swipe animation plays or while the zoom level does not
                        // match the contest's; see UpdateCanSnapshot.
                        if (!CanContestSnapshot)
                        {
                            return;
                        }
                        if (_contest == null) 
                        {
                            return;
                        }
                        // Guards against submitting requirements that were checked for a different
                        // active contest.
                        if (_contest.ContestId != GameController.Instance.ContestRequirementService.ActiveContestID)
                        {
                            ShowAlert(AlertFactory.Create("Error", "Contest requirements don't belong to this contest", false, "Okay"));
                            return;
                        }

                        // With IsSnapshotDownload false, PrepareSnapShot always uses the contest
                        // background.
                        ForShareClub=false;
                        IsSnapshotDownload=false;
                        PrepareSnapShot();

                        RemoveSnapshotTex();

                        float height = Screen.height;
                        float width = ContestService.FashionSnapshotSize.x * height / ContestService.FashionSnapshotSize.y;

                        // Contest submission always uses the single texture capturer, so no black
                        // background version is made.
                        GameController.Instance.OthographicScreenCapturer.CaptureScreen(new Rect((Screen.width - width) * 0.5f, (Screen.height - height) * 0.5f, width, height)
                            ,(Texture2D tex) => {
                                SnapshotTex = tex;
                                RestoreAfterSnapshot();
                            }
                            ,()=>{
                                RestoreAfterSnapshot();
                            });
                    }
                });
            return _contestSnapshotCommand;
        }
    }

    /// <summary>
    /// Clears each property before destroying its texture. The Unity object truth test skips null
    /// and already destroyed textures, so repeated calls do nothing more.
    /// </summary>
    void RemoveSnapshotTex()
    {
        Texture2D tex = SnapshotTex;
        SnapshotTex = null;
      
        
        if (tex)
        {
            UnityEngine.Object.DestroyImmediate(tex);
        }

        Texture2D tex2 = SnapshotWithBlackBg;
        SnapshotWithBlackBg = null;

        if (tex2)
        {
            UnityEngine.Object.DestroyImmediate(tex2);
        }
    }
    
    /// <summary>
    /// Contest snapshots, and downloads inside a contest, use ContestBgTexture; a download outside
    /// a contest uses an empty string as the background. It then prepares the character camera and
    /// hides the contest indicator, which RestoreAfterSnapshot undoes.
    /// </summary>
    void PrepareSnapShot()
    {
        if (!IsSnapshotDownload)
        {
            SnapshotBgTexture = ContestBgTexture;
        }
        else
        {
            if (IsContest)
            {
                var contestBgTexture = ContestBgTexture;
                SnapshotBgTexture = contestBgTexture;
            }else{
                SnapshotBgTexture = string.Empty;
            }
        }

        var characterDressupManager = (CharacterDressupManager)_dressupManager;
        characterDressupManager.DressupCameraImpl.PrepareSnapshot();
        ContestIndicatorViewModel.OnCanShowChanged(false);
    }

    /// <summary>
    /// Reverses PrepareSnapShot by restoring the camera, clearing the background and showing the
    /// contest indicator again; every capture path calls it in both of its callbacks.
    /// </summary>
    void RestoreAfterSnapshot()
    {


        var characterDressupManager = (CharacterDressupManager)_dressupManager;
        characterDressupManager.DressupCameraImpl.RestoreAfterSnapshot();			
		SnapshotBgTexture = null;
        ContestIndicatorViewModel.OnCanShowChanged(true);


    }

    public bool TriggerContentChanged { get; set; }
    public bool TriggerAutoClose { get; set; }
        
    /// <summary>
    /// Returns false when either object is null. When both are a Pose, an Expression or a Product
    /// it compares that type's own id; any other pairing, such as a Pose against a Product, falls
    /// through to comparing item ids.
    /// </summary>
    public bool IsPreviewing( IDressupObject dressupObject)
    {
        if (_currentPreviewItem == null) {
            return false;
        }
        if (dressupObject == null) { return false; }
        if ( dressupObject is Pose && _currentPreviewItem is Pose)
        {
            return ((Pose)_currentPreviewItem).PoseId == ((Pose)dressupObject).PoseId;
        }

        else if ( dressupObject is Expression && _currentPreviewItem is Expression)
        {
            return ((Expression)_currentPreviewItem).ExpressionId == ((Expression)dressupObject).ExpressionId;
        }

        else if ( dressupObject is Product && _currentPreviewItem is Product)
        {
            return ((Product)_currentPreviewItem).ProductId == ((Product)dressupObject).ProductId;
        }

        return _currentPreviewItem.GetItemId() == dressupObject.GetItemId();

    }

    /// <summary>
    /// current zooming level, 0 as zoom out, 1 as normal, 2 as zoom in
    /// </summary>
    public int ZoomLevel { get; protected set; }

    /// <summary>
    /// current panning level, 0, 1, 2 from top to bottom
    /// </summary>
    public int PanLevel { get; protected set; }

    /// <summary>
    /// Acts as the required zoom level for contest snapshots and is 0 when no contest is set.
    /// </summary>
    public int OptionalZoomLevel
    {
        get
        {
            if (_contest != null) {
                return this._contest.OptionalZoomLevel;
            } else {
                return 0;
            }
        }
    }

    /// <summary>
    /// Resets the pose only when the manager is a CharacterDressupManager.
    /// </summary>
    public void OnSocialPanelOpenned()
    {
        if (_dressupManager is CharacterDressupManager)
        {
            _dressupManager.ResetPose();
        }
    }

    /// <summary>
    /// Blocks contest snapshots until _onSwipeComplete recomputes CanContestSnapshot.
    /// </summary>
    void _onSwipeStart()
    {
        CanContestSnapshot = false;
        _isPlayingSwipeAnimation = true;
    }

    /// <summary>
    /// Resets the pose only if a dialog character exists, then clears the animation flag and
    /// recomputes CanContestSnapshot.
    /// </summary>
    void _onSwipeComplete()
    {
        if (_dressupManager != null) {
            var dialogCharacter = _dressupManager.DressupCameraImpl.GetDialogCharacter();
            if (dialogCharacter != null)
            {
                _dressupManager.ResetPose();
            }
            _isPlayingSwipeAnimation = false;
            UpdateCanSnapshot();
        }
    }

    /// <summary>
    /// Ignored in mannequin mode, and rotation only happens at user level 4 or above with a manager
    /// present.
    /// </summary>
    public void PlaySwipeRotation(float distance, float sizeX)
    {
        if (DressupMode == DressupModeEnum.Mannequin)
        {
            return;
        }
        if (this.UserDataService.CurrentLevelConfig.UserLevel >= 4 && _dressupManager != null)
        {
            _dressupManager.rotateCharacterBySwipe(distance,sizeX);
        }

    }

    /// <summary>
    /// Same gates as PlaySwipeRotation, but calls the lerped rotation.
    /// </summary>
    public void PlaySwipeLerpRotation(float distance, float sizeX)
    {
        if (DressupMode == DressupModeEnum.Mannequin)
        {
            return;
        }
        if (this.UserDataService.CurrentLevelConfig.UserLevel >= 4 && _dressupManager != null)
        {
            _dressupManager.lerpRotateCharacter(distance, sizeX);
        }
    }

    /// <summary>
    /// Picks the zoomed action at zoom level 2 and waits a fixed 3 seconds there, otherwise
    /// SwipeAnimationLength. Killing the previous sequence means only the latest swipe's completion
    /// callback fires. _onSwipeStart runs after the sequence is scheduled.
    /// </summary>
    public void PlaySwipeRightAnimation()
    {
        if (DressupMode == DressupModeEnum.Mannequin)
        {
            return;
        }
        if (_dressupManager != null)
        {
            var dialogCharacter = _dressupManager.DressupCameraImpl.GetDialogCharacter();

            if (dialogCharacter != null)
            {
                int actionIndex = ZoomLevel != 2 ? DressupPlaySwipeRightAnimationId : DressupPlayZoomSwipeRightAnimationId;
                _dressupManager.DoAction(actionIndex);

                if (_swipeSeq != null)
                {
                    _swipeSeq.Kill();
                }
                _swipeSeq = DOTween.Sequence();
                _swipeSeq.AppendInterval(ZoomLevel != 2 ? SwipeAnimationLength : 3f);
                _swipeSeq.AppendCallback(_onSwipeComplete);
                _swipeSeq.Play();
                _onSwipeStart();
            }
        }
    }

    /// <summary>
    /// Mirrors PlaySwipeRightAnimation, using its own action ids and the same interval and sequence
    /// handling.
    /// </summary>
    public void PlaySwipeLeftAnimation()
    {
        if (DressupMode == DressupModeEnum.Mannequin)
        {
            return;
        }
        if (_dressupManager != null)
        {
            var dialogCharacter = _dressupManager.DressupCameraImpl.GetDialogCharacter();

            if (dialogCharacter != null)
            {
                int actionIndex = ZoomLevel != 2 ? 9 : DressupPlayZoomSwipeLeftAnimationId;
                _dressupManager.DoAction(actionIndex);
                if (_swipeSeq != null)
                {
                    _swipeSeq.Kill();
                }
                _swipeSeq = DOTween.Sequence();
                _swipeSeq.AppendInterval(ZoomLevel != 2 ? SwipeAnimationLength : 3f);
                _swipeSeq.AppendCallback(_onSwipeComplete);
                _swipeSeq.Play();
                _onSwipeStart();
            }
        }
    }

    /// <summary>
    /// Zoom 1 pans up one step, clamped at 0, unless the contest fixes its optional zoom at 1. Zoom
    /// 2 drops back to zoom 1 unless the contest's optional zoom is 2. Zoom 0 does nothing.
    /// Example: PanLevel 0 becomes -1, is clamped to 0, and a change is still raised.
    /// </summary>
    public void OnDragUp()
    {
        if (DressupMode == DressupModeEnum.Mannequin)
        {
            return;
        }
        if (ZoomLevel == 1)
        {
            if (_contest == null || _contest.OptionalZoomLevel != 1)
            {
                PanLevel -= 1;
                if (PanLevel < 0)
                {
                    PanLevel = 0;
                }
                RaisePropertyChanged(() => PanLevel);
            }
        }
        else if (ZoomLevel == 2)
        {
            if (_contest == null || _contest.OptionalZoomLevel != 2) {
                ZoomLevel = 1;
                RaisePropertyChanged(() => ZoomLevel);
            }
        }
    }

    /// <summary>
    /// Same rules as OnDragUp, but the pan goes down and is clamped at 2. Example: PanLevel 2
    /// becomes 3 and is set back to 2.
    /// </summary>
    public void OnDragDown()
    {
        if (DressupMode == DressupModeEnum.Mannequin)
        {
            return;
        }
        if (ZoomLevel == 1)
        {
            if (_contest == null || _contest.OptionalZoomLevel != 1)
            {
                PanLevel += 1;
                if (PanLevel > 2)
                {
                    PanLevel = 2;
                }
                RaisePropertyChanged(() => PanLevel);
            }
        }
        else if (ZoomLevel == 2)
        {
            if (_contest == null || _contest.OptionalZoomLevel != 2) {
                ZoomLevel = 1;
                RaisePropertyChanged(() => ZoomLevel);
            }
        }
    }

    /// <summary>
    /// PlaySwipeLeftAnimation checks mannequin mode again and also requires a dialog character.
    /// </summary>
    public void OnDragLeft()
    {
        if (DressupMode == DressupModeEnum.Mannequin)
        {
            return;
        }
        PlaySwipeLeftAnimation();
    }

    public void OnDragRight()
    {
        if (DressupMode == DressupModeEnum.Mannequin)
        {
            return;
        }
        PlaySwipeRightAnimation();
    }

    /// <summary>
    /// Cycles 0, 1, 2 and back to 0, leaving PanLevel unchanged.
    /// </summary>
    public void OnZoom()
    {
        if (DressupMode == DressupModeEnum.Mannequin)
        {
            return;
        }
        ZoomLevel += 1;
        if (ZoomLevel > 2)
        {
            ZoomLevel = 0;
        }
        RaisePropertyChanged(() => ZoomLevel);
    }

    /// <summary>
    /// Jumps straight to zoom level 2 without changing the pan.
    /// </summary>
    public void ZoomToFace()
    {
        if (DressupMode == DressupModeEnum.Mannequin)
        {
            return;
        }
        ZoomLevel = 2;
        RaisePropertyChanged(() => ZoomLevel);
    }

    /// <summary>
    /// Resets both levels and raises a notification for each; ContestSnapshotCommand calls this
    /// when zoom must be 0.
    /// </summary>
    public void ResetZoom()
    {
        ZoomLevel = 0;
        RaisePropertyChanged(() => ZoomLevel);
        PanLevel = 0;
        RaisePropertyChanged(() => PanLevel);
    }

    /// <summary>
    /// Resets only the pan and leaves the zoom level as it is.
    /// </summary>
    public void ResetPan()
    {
        PanLevel = 0;
        RaisePropertyChanged(() => PanLevel);
    }

    /// <summary>
    /// Recomputes snapshot readiness once the camera's zoom or pan animation ends.
    /// </summary>
    public void OnZoomPanAnimationFinished()
    {
        UpdateCanSnapshot();
    }

    /// <summary>
    /// Leaves CanContestSnapshot unchanged while a swipe plays. With a contest, zoom must equal its
    /// optional zoom level; without one, zoom must be 0. Example: optional 1 and zoom 1 give true.
    /// Pan is not checked here; ContestSnapshotCommand checks it separately.
    /// </summary>
    public void UpdateCanSnapshot()
    {
        if (!_isPlayingSwipeAnimation)
        {
            if (_contest != null) {
                CanContestSnapshot = (ZoomLevel == _contest.OptionalZoomLevel);
            } else {
                CanContestSnapshot = ZoomLevel == 0;
            }
        }
    }

    /// <summary>
    /// The explicit cast keeps null as null. The id is IntValue when positive, otherwise
    /// IntValueOr; example: IntValue 0 and IntValueOr 57 give id 57. The id is then read according
    /// to the shortcut label.
    /// </summary>
    public void OnContestRequirementGoCallback(object goParameter)
    {
        var parameter = (ContestRequirementGoParameter)goParameter;

        if (parameter != null) {
            if (parameter.ShortcutCondition != null) {
                int id = parameter.ShortcutCondition.IntValue <= 0 ? parameter.ShortcutCondition.IntValueOr : parameter.ShortcutCondition.IntValue;
                
                switch (parameter.ShortcutCondition.Label) {
                case "SpecificItem":
                {
                    // A hidden product or a hidden you-customization that the user has not
                    // unlocked shows its popup and stops the navigation.
                    var item = this.UserDataService.GetItem(id);
                    int categoryId = item != null ? item.CategoryId : 0;
                    if (item != null)
                    {
                        //check has unlocked item
                        var product = GameController.Instance.UserDataService.GetProductByItemId(item.ItemId);
                        if(product != null && product.IsHidden && !GameController.Instance.UserDataService.HasUserUnlockItem(product))
                        {
                            GameController.Instance.ShowPopupWhenItemIsHidden(product);
                            break;
                        }

                        var youCustomization = GameController.Instance.UserDataService.GetYouCustomizationByItemId(item.ItemId);
                        if(youCustomization != null && youCustomization.IsHidden && !GameController.Instance.UserDataService.HasUserUnlockItem(youCustomization))
                        {
                            GameController.Instance.ShowPopupWhenLockItemLocked(youCustomization);
                            break;
                        }


                        var category = this.UserDataService.GetCategory(categoryId);
                        if (category != null) {
                            // OnlyForYou categories go to tab 0 and the you-customization list;
                            // other categories go to tab 3 and the category list. The list is
                            // filled before the search below.
                            if (category.OnlyForYou) {
                                if (this.UserDataService.IsAccessory(category.CategoryId)) {
                                    OnTabSelectedCommand.Execute(0);
                                } else {
                                    OnTabSelectedCommand.Execute(0);
                                }
                                _onYouCustomizationSelected(categoryId);
                            } else {
                                OnTabSelectedCommand.Execute(3);
                                _onCategorySelected(categoryId);
                            }

                            // Scrolls to the first object with the item id and shows the quest
                            // lock popup when the user has not unlocked it.
                            foreach (var dressupObject in _dressupObjects) {
                                if (dressupObject.GetItemId() == id)
                                {
                                    int index = this.DressupObjects.IndexOf(dressupObject);

                                    jumpTo(index);

                                    if (!GameController.Instance.UserDataService.HasUserUnlockItem(dressupObject))
                                    {
                                        _checkDisplayQuestLockedPopup(dressupObject.GetUnlockQuestId());
                                    }
                                    break;
                                }
                            }

                            // Selects the same item after the jump, so it is scrolled to and
                            // selected.
                            var selectedDressupObject =  _dressupObjects.Where(x => x.GetItemId() == item.ItemId).FirstOrDefault();
                            if (selectedDressupObject != null) {
                                OnSelected(selectedDressupObject);
                            }

                        }
                    }
                    
                }   
                    break;
                // Award items only switch to tab 6 without selecting an item.
                case "AwardItem":
                    OnTabSelectedCommand.Execute(6);
                    break;
                // Here the id is a brand id, selected on tab 4.
                case "Brand":
                    this.OnTabSelectedCommand.Execute(4);
                    _onBrandSelected(id);
                    break;
                // An unlocked mystery set opens a fixed brand on tab 4; a locked one opens the
                // mystery panel instead.
                case "Collection":
                    SellaZo.Models.DB.MysterySet mysterySet = GameController.Instance.MysteryService.GetMysterySetById(id);
                    if (mysterySet != null)
                    {
                        if (!GameController.Instance.MysteryService.UnlockedMysterySet.ContainsKey(mysterySet))
                        {
                            GameController.Instance.MainMenuViewModel.ShowMysteryPanel(mysterySet.MysterySetId, null);
                        }
                        else
                        {
                            this.OnTabSelectedCommand.Execute(4);
                            _onBrandSelected(29);
                        }
                    }
                    break;
                // A deal the user does not have shows a not-available alert. An active deal goes
                // to the normal state, queues the special deal popup, then enters the popup state.
                // An inactive deal navigates to its first item that has a product.
                case "Deal":
                    if (this.UserDataService.IsUserSpecialDeal(id)) {
                        if (GameController.Instance.SpecialDealService.IsActiveDeal(id))
                        {
                            StateService.Instance.GoToNormalState();
                            GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
                            StateService.Instance.GoToPopupState();
                        }
                        else {
                            // When the deal has no "item" entry with a product, dealItemId is 0
                            // and the lookups below find nothing to select.
                            int dealItemId = this.UserDataService.GetSpecialDealContent(id).Where(x => x.UnlockType.Equals("item") && this.UserDataService.GetProductByItemId(x.UnlockId) != null).Select(x => x.UnlockId).FirstOrDefault();
                            var item = this.UserDataService.GetItem(dealItemId);
                            if (item != null) {

                                var product = GameController.Instance.UserDataService.GetProductByItemId(dealItemId);
                                if (product != null) {
                                    this.OnTabSelectedCommand.Execute(4);
                                    // Opens the item's brand on tab 4 before searching
                                    // _dressupObjects for the deal item.
                                    _onBrandSelected(item.BrandId);

                                    foreach (var dressupObject in _dressupObjects) {
                                        if (dressupObject.GetItemId() == dealItemId)
                                        {
                                            int index = this.DressupObjects.IndexOf(dressupObject);
                                            jumpTo(index);
                                            break;
                                        }
                                    }

                                    var selectedDressupObject = _dressupObjects.Where(x => x.GetItemId() == dealItemId).FirstOrDefault();
                                    if (selectedDressupObject != null) {
                                        OnSelected(selectedDressupObject);
                                    }
                                }
                            }

                        }
                       
                    } else {
                        GameController.Instance.MainMenuViewModel.ShowAlert(AlertFactory.CreatSpecialDealNotAvailableAlert(), () => { });
                    }
                    break;
                // Tab 3 runs first, and an OnlyForYou category then switches to tab 0.
                case "Type":
                    {
                        this.OnTabSelectedCommand.Execute(3);

                        int clothingTypeId = id;
                        var category = this.UserDataService.GetCategory(clothingTypeId);
                        if (category != null)
                        {
                            if (category.OnlyForYou) {
                                if (this.UserDataService.IsAccessory(category.CategoryId)) {
                                    OnTabSelectedCommand.Execute(0);
                                } else {
                                    OnTabSelectedCommand.Execute(0);
                                }
                                _onYouCustomizationSelected(clothingTypeId);
                            } else {
                                OnTabSelectedCommand.Execute(3);
                                _onCategorySelected(clothingTypeId);
                            }
                        }

                    }
                    break;
                // Color and feature shortcuts do nothing.
                case "Color":

                    break;
                case "feature":

                    break;
                }

            }
        }
    }

}
