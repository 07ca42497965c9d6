using System;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.MvvmCross.ViewModels;
using SellaZo.Services;
using SellaZo.Models.DB;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using Cirrious.CrossCore;
using UnityEngine;

/// <summary>
/// Shared base for view models. It supplies services resolved lazily from the Mvx container and
/// controllers found once by scene tag, caching each on first use. Alerts keep one pending
/// confirm/cancel callback pair. ShowAlert stores the pair and pauses the close-up camera, and
/// OnAlertClose restores the camera and runs the matching callback. The base also publishes the
/// user's wearing profile and formats time spans.
/// </summary>
public abstract class BaseViewModel : EvdaFen.MvvmCross.ViewModels.BaseViewModel
{
    public bool CanEnqueueCallback = true;

    protected BaseViewModel()
    {
    }

    public void UpdateUserWearingProfile()
    {
        // Works with the character whose id is 1; the wearing lists below use the same id.
        UserCharacter character = this.UserDataService.GetUserCharacterByCharacterId(1);

        Pose pose = this.UserDataService.GetUserCharacterEquippedPose(character);
        Expression expression = this.UserDataService.GetUserCharacterEquippedExpression(character);

        // refresh first, since my user profile might have set null
        DynamoDBService.RefreshMyUserProfile();

        // A character with no equipped expression gets the idle face animation path; the body
        // animation falls back to idle the same way when there is no pose.
        DynamoDBService.MyUserProfile.face_animation_asset_path = (expression == null)
            ? AssetSolvavoService.GetAnimationPath(DialogCharacter.IdleFaceAnimationAssetId)
            : AssetSolvavoService.GetAnimationPath(expression.FaceAnimationAssetId);
        
        DynamoDBService.MyUserProfile.body_animation_asset_path = (pose == null)
            ? AssetSolvavoService.GetAnimationPath(DialogCharacter.IdleBodyAnimationAssetId)
            : AssetSolvavoService.GetAnimationPath(pose.BodyAnimationAssetId);

        DynamoDBService.MyUserProfile.wearing_list = GameController.Instance.CharacterService.GetCharacterWearingIds(1);
        DynamoDBService.MyUserProfile.wearing_assetid_list = GameController.Instance.CharacterService.GetCharacterWearingAssetIds(1);
        
		// The club is told through chat only when the upload succeeds and the user belongs to a
		// club.
		DynamoDBService.UpdateUserWearing(DynamoDBService.MyUserProfile,
                                          (status, msg) =>
		{
			if(status == LoadingStatus.SUCCESS && ClubService.HasClub)
			{
                ChatService.SendUpdateClubInfo();
			}
		});

    }

    public string GetTimeString(TimeSpan ts)
    {
        // Zero or negative parts are omitted, and seconds appear only when there are no days. For
        // example, 1d 2h 3m 4s gives "1d2h3m", 0d 0h 5m 7s gives "5m7s", and a zero span gives an
        // empty string.
        return 
        (ts.Days <= 0 ? string.Empty: string.Format("{0}d", ts.Days)) + 
        (ts.Hours <= 0 ? string.Empty : string.Format("{0}h", ts.Hours)) +
        (ts.Minutes <= 0 ? string.Empty : string.Format("{0}m", ts.Minutes)) + 
        (ts.Days == 0 && ts.Seconds > 0 ? string.Format("{0}s", ts.Seconds) : string.Empty);
    }

    public BaseViewModel Parent
    {
        get;
        protected set;
    }

    private UserDataService _UserDataService;
    public UserDataService UserDataService
    {
        // Resolved from the container on first read and reused afterwards.
        get { return _UserDataService ?? (_UserDataService= Mvx.Resolve<UserDataService>()); }
        set { }
    }

    private System.Action _alertConfirmed;
    private System.Action _alertCancelled;

    /// <summary>
    /// Calling again before the alert closes replaces any callbacks still pending.
    /// </summary>
    public virtual void ShowAlert(Alert alert, System.Action cb_confirmed = null, System.Action cb_cancelled = null) 
    {
        _alertConfirmed = cb_confirmed;
        _alertCancelled = cb_cancelled;

        UserInteraction.ShowAlert<AlertView>(alert, OnAlertClose);

        // The close-up camera is disabled only when the game controller exists and has that
        // service; OnAlertClose re-enables it under the same check.
        if (GameController.Instance && GameController.Instance.CloseUpCameraService != null)
        {
            GameController.Instance.CloseUpCameraService.SetEnabled(false);
            GameController.Instance.IsAlertViewShowing = true;
        }
    }

    /// <summary>
    /// Closes this view model's view, clearing the screen for the next one.
    /// </summary>
    protected void Clear()
    {
        Close(this);
    }

    protected virtual void OnAlertClose(Alert alert)
    {
        if (GameController.Instance && GameController.Instance.CloseUpCameraService != null)
        {
            GameController.Instance.CloseUpCameraService.SetEnabled(true);
            GameController.Instance.IsAlertViewShowing = false;
        }

        // Only the callback matching the user's choice runs. Its exceptions are logged rather than
        // rethrown, and it is cleared afterwards so it cannot run twice.
        if (alert.Confirmed)
        {
            if (_alertConfirmed != null)
            {
                try
                {
                    _alertConfirmed();
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                    Debug.LogError("OnAlertClose->_alertConfirmed Expection");
                }

                _alertConfirmed = null;
            }
        }
        else
        {
            if (_alertCancelled != null)
            {
                try
                {
                    _alertCancelled();
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                    Debug.LogError("OnAlertClose->_alertCancelled Expection");
                }

                _alertCancelled = null;
            }
        }
    }

    private StatisticsService _statisticsService;
    /// <summary>
    /// Resolved from the container once and cached.
    /// </summary>
    public StatisticsService StatisticsService {
        get
        {
            if (_statisticsService == null)
            {
                _statisticsService = Mvx.Resolve<StatisticsService>();
            }

            return _statisticsService; 
        }
    }
    
    private FacebookService _FacebookService;
    public FacebookService FacebookService
    {
        get { return _FacebookService ?? (_FacebookService = Mvx.Resolve<FacebookService>()); }
    }
    
    private ClubService _ClubService;
    public ClubService ClubService
    {
        get { return _ClubService ?? (_ClubService = Mvx.Resolve<ClubService>()); }
    }
    
    private ChatService _ChatService;
    public ChatService ChatService
    {
        get { return _ChatService ?? (_ChatService = Mvx.Resolve<ChatService>()); }
    }
    
    private VersionController _VersionController;
    public VersionController VersionController
    {
        get
        {
            if (_VersionController == null)
            {
                // Finds the object tagged "VersionController" in the scene on first access; that
                // object must exist when this is first read, and the component is cached
                // afterwards.
                _VersionController = GameObject.FindGameObjectWithTag("VersionController").GetComponent<VersionController>();
            }

            return _VersionController;
        }
    }
    
    private NotificationController _NotificationController;
    public NotificationController NotificationController
    {
        get
        {
            if (_NotificationController == null)
            {
                // Same one-time tag lookup as VersionController, here for the
                // "NotificationController" tag.
                _NotificationController = GameObject.FindGameObjectWithTag("NotificationController").GetComponent<NotificationController>();
            }

            return _NotificationController;
        }
    }
}
