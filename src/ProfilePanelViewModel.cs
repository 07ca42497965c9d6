/*
 * Drives a profile panel that shows either the player's own profile or another player's. Init2
 * checks DynamoDBService.ProfileStatus and either calls SecondInit at once or subscribes it to
 * OnProfileChanged. SecondInit picks the profile. The player's own profile uses the live user
 * database. For another player, a cloud backup is downloaded and copied to Pfs/{user_id}.dk, and a
 * DatabaseManager is connected to it. OnDBLoaded then builds the status rows, creates and dresses
 * the dialog character, and the edit and portfolio commands work against the loaded profile and
 * Connection. DoClose undoes the setup and queues follow-up popups, and Dispose must run after it
 * because it reads _BackPopup.
 */
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen;
using EvdaFen.Solvavo;
using EvdaFen.IO;
using EvdaFen.UserService;
using SellaZo.Models.DB;
using SellaZo.Services;
using Prime31;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using UnityEngine;
using System.ComponentModel;
using EvdaFen.Threading;

public class ProfilePanelViewModel : BaseNetworkViewModel
{
    public Action OnCloseAction { get; set; }

    public IUIControllerViewModel LastViewModel { get; set; }

    /// <summary>
    /// Both collections start empty so bindings never see null before a profile loads. OnDispose
    /// gets an empty body because Dispose invokes it without a null check. The weak subscription
    /// runs OnIsContactInfoEnabledChanged on every change of IsContactInfoEnabled and is handed to
    /// AddDisposable for release.
    /// </summary>
    public ProfilePanelViewModel()
    {
        _ProfileStatusList = new ObservableCollection<ProfileStatusElementViewModel>();
        _PortfolioElementList = new ObservableCollection<PortfolioElementViewModel>();

        OnDispose = () =>
        {
        };

        ProgressViewModel = new DownloadProgressViewModel();

        AddDisposable(this.WeakSubscribe(() => IsContactInfoEnabled,
            (s, e) => OnIsContactInfoEnabledChanged()));
    }

    private bool _ConnectedFacebook;

    public DownloadProgressViewModel ProgressViewModel { get; private set; }

    public bool ConnectedFacebook
    {
        get { return _ConnectedFacebook; }
        set
        {
            _ConnectedFacebook = value;
            RaisePropertyChanged(() => ConnectedFacebook);
        }
    }

    private bool _showAdsRemoveText;
    public bool ShowAdsRemoveText
    {
        get
        {
            return _showAdsRemoveText;
        }
        set
        {
            _showAdsRemoveText = value;
            RaisePropertyChanged(() => ShowAdsRemoveText);
        }
    }

    private string _message;

    public string Message
    {
        get { return _message; }
        set
        {
            _message = value;
            RaisePropertyChanged(() => Message);
        }
    }

    private UserProfile _UserProfile;

    public UserProfile UserProfile
    {
        get { return _UserProfile; }
        set
        {
            _UserProfile = value;
            RaisePropertyChanged(() => UserProfile);
        }
    }

    private bool _IsContactInfoEnabled;

    public bool IsContactInfoEnabled
    {
        get { return _IsContactInfoEnabled; }
        set
        {
            _IsContactInfoEnabled = value;
            RaisePropertyChanged(() => IsContactInfoEnabled);
        }
    }

    private ObservableCollection<ProfileStatusElementViewModel> _ProfileStatusList;

    public ObservableCollection<ProfileStatusElementViewModel> ProfileStatusList
    {
        get { return _ProfileStatusList; }
        set
        {
            _ProfileStatusList = value;
            RaisePropertyChanged(() => ProfileStatusList);
        }
    }

    private ObservableCollection<PortfolioElementViewModel> _PortfolioElementList;

    public ObservableCollection<PortfolioElementViewModel> PortfolioElementList
    {
        get { return _PortfolioElementList; }
        set
        {
            _PortfolioElementList = value;
            RaisePropertyChanged(() => PortfolioElementList);
        }
    }

    private bool _IsProfileStatusCreated;

    public bool IsProfileStatusCreated
    {
        get { return _IsProfileStatusCreated; }
        set
        {
            _IsProfileStatusCreated = value;
            RaisePropertyChanged(() => IsProfileStatusCreated);
        }
    }

    private bool _ShowDownloadNewVersionMsg;

    public bool ShowDownloadNewVersionMsg
    {
        get { return _ShowDownloadNewVersionMsg; }
        set
        {
            _ShowDownloadNewVersionMsg = value;
            RaisePropertyChanged(() => ShowDownloadNewVersionMsg);
        }
    }

    private ISQLiteConnection _Connection;

    public ISQLiteConnection Connection
    {
        get { return _Connection; }
        set
        {
            _Connection = value;
            RaisePropertyChanged(() => Connection);
        }
    }

    private PortfolioElementViewModel _PortfolioElementViewModel;

    /// <summary>
    /// Notifies only when a different element is assigned, so clicking the element that is already
    /// selected raises no second change.
    /// </summary>
    public PortfolioElementViewModel SelectedPortfolio
    {
        get
        {
            return _PortfolioElementViewModel;
        }
        set
        {
            if (value != _PortfolioElementViewModel)
            {
                _PortfolioElementViewModel = value;
                RaisePropertyChanged(() => SelectedPortfolio);
            }
        }
    }

    private string _VIPTitle = string.Empty;

    public string VIPTitle
    {
        get { return _VIPTitle; }
        set
        {
            _VIPTitle = value;
            RaisePropertyChanged(() => VIPTitle);
        }
    }

    private DatabaseManager _DatabaseManager;
    /// <summary>
    /// Defaults to true. SecondInit sets it only when a SelectedProfile exists, so opening with no
    /// selected profile leaves it at its current value.
    /// </summary>
    public bool IsMe = true;
    private DialogCharacter _Character;
    private float _Depth;
    public Params Parameter;
    /// <summary>
    /// Set when Init2 subscribed SecondInit to OnProfileChanged, so that DoClose knows to
    /// unsubscribe it.
    /// </summary>
    public bool NeedRemoveProfileChanged;
    /// <summary>
    /// Filled by DoClose only when the panel was opened from ClubFind, then handed to
    /// RequestedBy.CallBack in Dispose. Otherwise it stays null.
    /// </summary>
    private string _BackPopup;

    /// <summary>
    /// PreviousState holds the name of the QueuePopupState the panel was opened from. DoClose
    /// compares it against ClubFind and ClubInfo.
    /// </summary>
    public class Params
    {
        public Params()
        {
        }

        public string PreviousState { get; set; }
    }

    /// <summary>
    /// Set by the click actions of the status rows. Those actions queue their own popups, so
    /// DoClose must not queue the club popups as well.
    /// </summary>
    private bool _StatusClicked = false;

    private bool _Enable;

    public bool Enabled
    {
        get { return _Enable; }
        set
        {
            _Enable = value;
            RaisePropertyChanged(() => Enabled);
        }
    }

    /// <summary>
    /// Marks the panel enabled before loading, so the view is active while the profile may still be
    /// loading.
    /// </summary>
    public void ShowProfile(Params para)
    {
        Enabled = true;
        Init(para);
    }
    public void Init(Params para)
    {
        Init2(para);
    }
    /// <summary>
    /// Branches on the shared profile load state and always returns null. LOADING means a load is
    /// already running, so SecondInit is only queued as a listener. IDLE starts a load: SecondInit
    /// is subscribed first, so the delegate passed to RegisterSocialMediaService already includes
    /// it. FAIL closes the panel at once. Every call also subscribes OnMeChanged, which DoClose
    /// removes once, so each Init must be paired with one DoClose.
    /// </summary>
    public IUIControllerViewModel Init2(Params para)
    {
        int _, __, daySinceLastSentr;
        bool last7 = false;
        bool yesterday = false;
        Dictionary<int, int> tEarnList = GameController.Instance.FurnitureService.GetLast7DaysEarn(
            GameController.Instance.FurnitureService.GetTotalBoutiqueIncome(DateTime.Now), out _, out __, out last7, out daySinceLastSentr, out yesterday);
        ShowDownloadNewVersionMsg = false;
        if (GameController.Instance.CharacterService.CanSelectCharacter)
        {
            GameController.Instance.CharacterService.HideCharacters();
        }
        Parameter = para;

        switch (DynamoDBService.ProfileStatus)
        {
            case LoadingStatus.LOADING:
                LoadStatus = LoadingStatus.LOADING;

                DynamoDBService.OnProfileChanged += SecondInit;
                NeedRemoveProfileChanged = true;
                break;

            case LoadingStatus.SUCCESS:
                SecondInit(LoadingStatus.SUCCESS);
                break;

            case LoadingStatus.FAIL:
                // The alert is shown before closing. The service is then registered again with no
                // callback, so the next open starts from the IDLE or LOADING path.
                ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty));
                DoClose();

                Setup.RegisterSocialMediaService(null, true);
                break;

            case LoadingStatus.IDLE:
                LoadStatus = LoadingStatus.LOADING;
                DynamoDBService.OnProfileChanged += SecondInit;

                Setup.RegisterSocialMediaService(DynamoDBService.OnProfileChanged, true);

                NeedRemoveProfileChanged = true;
                break;
        }

        FacebookService.OnMeChanged += OnMeChanged;

        return null;
    }


    /// <summary>
    /// Showing contact info switches the dialog camera off. Hiding it switches the camera back on
    /// and replays the idle animation, but not while avatar items are still downloading. In that
    /// case WearCharacterCloths turns the camera on when the download completes.
    /// </summary>
    private void OnIsContactInfoEnabledChanged()
    {
        if (IsContactInfoEnabled)
        {
            OmgGoogleAnalyticsService.Instance.LogScreen("SocialContactInfo");
            GameController.Instance.TurnOffDialogCamera();
        }
        else
        {
            if (!ProgressViewModel.IsDownloading)
            {
                GameController.Instance.TurnOnDialogCamera();
                if (_Character != null)
                {
                    // Replays the profile's own face and body animation when a profile is loaded,
                    // and the default idle animation otherwise.
                    if (UserProfile != null)
                        _Character.PlayIdleAnimation(UserProfile.face_animation_asset_path, UserProfile.body_animation_asset_path);
                    else
                        _Character.PlayIdleAnimation();
                }
            }
        }
    }

    /// <summary>
    /// Runs directly from Init2 or as an OnProfileChanged listener. A failure shows alert code 7001
    /// and closes the panel when the alert is dismissed.
    /// </summary>
    public void SecondInit(LoadingStatus status)
    {
        if (status == LoadingStatus.FAIL)
        {
            LoadStatus = LoadingStatus.FAIL;
            ShowAlert(AlertFactory.CreateConnectionFailedAlert("7001"), new Action(() =>
            {
                DoClose();
            }), null);
            return;
        }

        // The listener stays subscribed until DoClose, so later profile changes would land here.
        // Once a profile is set, nothing is rebuilt.
        if (UserProfile != null)
        {
            return;
        }

        if (DynamoDBService.SelectedProfile != null)
        {

            // A selected profile whose user_id matches the player's own is treated as the player's
            // own, refreshed from MyUserProfile, and loaded from the local database.
            if (DynamoDBService.SelectedProfile.user_id == DynamoDBService.MyUserProfile.user_id)
            {
                UserProfile = DynamoDBService.RefreshMyUserProfile();
                OmgGoogleAnalyticsService.Instance.LogScreen("SocialSocialProfile");
                IsMe = true;
            }
            else
            {
                UserProfile = DynamoDBService.SelectedProfile;
                OmgGoogleAnalyticsService.Instance.LogScreen("SocialSocialOtherPlayerProfile");
                IsMe = false;
            }
        }
        else
        {
            // No profile is selected, so the player's own profile is shown. IsMe keeps its value.
            UserProfile = DynamoDBService.RefreshMyUserProfile();
            OmgGoogleAnalyticsService.Instance.LogScreen("SocialSocialProfile");
        }

        if (IsMe)
        {
            LoadStatus = LoadingStatus.SUCCESS;
            Connection = GameController.Instance.UserDataService.Connection;
            OnDBLoaded();
        }
        else
        {
            // Another player's data has to be fetched: the latest backup record is looked up by
            // device id and Facebook id, and the panel stays in LOADING until the database
            // connects or no record is found.
            LoadStatus = LoadingStatus.LOADING;

            StandardCloudBackupManager.GetLatestDynamo((Hashtable hash) =>
            {
                // No backup record exists. Loading ends with an alert, and no character or status
                // list is built.
                if (hash == null)
                {
                    LoadStatus = LoadingStatus.SUCCESS;
                    ShowAlert(AlertFactory.CreateShowUserPorfileAlert());
                }
                else
                {
                    // The backup is downloaded from the server URL plus user_db_backup/ plus the
                    // record's backup_path. The callback receives a directory path, whose files
                    // are scanned below.
                    StandardCloudBackupManager.GetLatestS3(EvdaFen.Net.HttpRequest.ServerUrl + "user_db_backup/" + hash["backup_path"].ToString(),
                        (string tempPath) =>
                        {
                            // Everything after the download is moved to the main thread, because
                            // it touches the file system layout, bindings and Unity objects in one
                            // sequence.
                            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                            {
                                // DoClose sets UserProfile to null. If the panel closed during the
                                // download, this check skips the copy and the connect.
                                if (UserProfile != null)
                                {
                                    //copy to Pfs/{user_id}.dk
                                    if (!Directory.Exists(StoragePath.Instance.GetSecureDocumentPath("Pfs")))
                                        Directory.CreateDirectory(StoragePath.Instance.GetSecureDocumentPath("Pfs"));

                                    // Every .db file found is copied to the same Pfs/{user_id}.dk
                                    // target with overwrite, so if several exist the last one
                                    // copied wins.
                                    string[] files = Directory.GetFiles(tempPath);

                                    foreach (string s in files)
                                    {
                                        string fileName = Path.GetFileName(s);
                                        if (fileName.EndsWith(".db"))
                                        {
                                            try
                                            {
                                                string tempFilePath = StoragePath.Instance.GetSecureDocumentPath(string.Format("Pfs/{0}.dk", UserProfile.user_id));
                                                File.Copy(s, tempFilePath, true);
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failed copy is only logged. The code still goes
                                                // on to connect to whatever file is already at the
                                                // target path.
                                                Debug.LogError("File copy failed:" + ex.Message);
                                            }
                                        }
                                    }

                                    // The manager opens the copied file with app.db attached. Both
                                    // handlers are attached before Connect so the Connected event
                                    // cannot be missed.
                                    _DatabaseManager = new DatabaseManager();
                                    _DatabaseManager.Name = string.Format("Pfs/{0}.dk", UserProfile.user_id);
                                    _DatabaseManager.AttachmentNames = new string[] { "app.db" };
                                    _DatabaseManager.Connected += (connection) =>
                                    {
                                        Connection = connection;
                                        LoadStatus = LoadingStatus.SUCCESS;
                                        OnDBLoaded();
                                    };
                                    _DatabaseManager.Disconnected += () =>
                                    {
                                    };
                                    _DatabaseManager.Connect();
                                }
                            });
                        });
                }
            }, UserProfile.device_unique_id, UserProfile.facebook_id, true);
        }
    }

    /// <summary>
    /// Runs once a Connection is available. It fills the status list, hides the world characters,
    /// and saves the dialog camera depth so DoClose can restore it.
    /// </summary>
    private void OnDBLoaded()
    {
        LoadProfileStatusList();

        // Only sets the flag to true here. OnMeChanged and DoDisconnectFacebook handle clearing
        // it.
        if (FacebookService.Me != null)
            ConnectedFacebook = true;

        GameController.Instance.IsProfilePanelShowing = true;
        GameController.Instance.CharacterService.HideCharacters();
        _Depth = GameController.Instance.DialogCamera.depth;

        // vip_level is parsed with int.Parse, so a non-numeric value throws. A title is shown only
        // for the player's own profile with a level above 0, so for example level 0 or another
        // player's profile gives an empty title.
        VIPLevelConfig viplc = UserDataService.GetVIPLevelConfig(int.Parse(UserProfile.vip_level));
        if (viplc != null)
            VIPTitle = viplc.VipLevel > 0 && IsMe ? viplc.DisplayName : string.Empty;
        else
            VIPTitle = string.Empty;

        // A non-empty wearing list means the saved outfit should be shown. Another player's outfit
        // is drawn only if their game version allows profile viewing. Otherwise
        // ShowDownloadNewVersionMsg is raised and no character is created.
        if (UserProfile.wearing_list.Count > 0)
        {
            if (IsMe || VersionController.ViewProfileEnabled(UserProfile.gameVersion))
            {
                _Character = GameController.Instance.CharacterService.CreateDialogCharacter(1,
                    DialogCharacter.DialogPosition.Profile);
                // The character is stripped first so that only the profile's items are equipped
                // later. Any missing assets are downloaded first, with WearCharacterCloths passed
                // as the completion callback.
                _Character.EquipmentController.UnequipAllItems(true);
                _Character.EquipmentController.AdjustHeelHeight();

                bool result = GameController.Instance.OmgBundleUpdateService
                    .CheckUserProfileAssetDownload(_Character, UserProfile, string.Empty) > 0;
                if (result)
                {
                    ProgressViewModel.StartLoadAvatarItems(_Character, WearCharacterCloths);
                }
                else
                {
                    WearCharacterCloths();
                }
            }
            else
            {
                ShowDownloadNewVersionMsg = true;
            }
        }
        else
        {
            // With no saved outfit, the player's own profile gets the default character. Another
            // player's profile gets a character built from the item ids of the local character 1.
            if (IsMe)
                _Character = GameController.Instance.CharacterService.CreateDialogCharacter(1,
                    DialogCharacter.DialogPosition.Profile);
            else
                _Character = GameController.Instance.CharacterService.CreateDialogCharacter(1,
                    GameController.Instance.UserDataService.GetItemListForCharacter(1)
                    .Select(x => x.ItemId.ToString()).ToList(),
                    DialogCharacter.DialogPosition.Profile);

            GameController.Instance.TurnOnDialogCamera();
            _Character.PlayIdleAnimation();
        }
    }

    /// <summary>
    /// Set by SetReturnToProfile. DoClose then keeps DynamoDBService.SelectedProfile, so that the
    /// queued Profile popup reopens the same profile.
    /// </summary>
    private bool IsReturnToProfile;

    /// <summary>
    /// The click actions call this right after queueing their target popup. For example, the Club
    /// row queues ClubInfo and then Profile, so the profile reappears after the club screen.
    /// </summary>
    public void SetReturnToProfile()
    {
        IsReturnToProfile = true;
        GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.Profile);
    }

    /// <summary>
    /// Another player's profile from a game version without the extra fields returns early and
    /// leaves the current list in place. Rows are collected in a fresh collection and assigned once
    /// at the end, so bindings get a single change. The row order is Club, Fashionista Since,
    /// Sales, Challenges, Staff.
    /// </summary>
    public void LoadProfileStatusList()
    {
        if (!IsMe && !VersionController.ProfileExtraVersionEnabled(UserProfile.gameVersion))
            return;

        ObservableCollection<ProfileStatusElementViewModel> tList = new ObservableCollection<ProfileStatusElementViewModel>();

        UserProfile.Print();

        //Club
        if (UserProfile.HasClub)
        {
            ProfileStatusElementViewModel psevm = new ProfileStatusElementViewModel()
            {
                ProfileStatus = new SimpleProfileStatus()
                {
                    IconName = "social",
                    Title = "Club",
                    OnClickAction = () =>
                    {
                        _StatusClicked = true;
                        ClubService.SelectedClubId = UserProfile.club_id;
                        GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ClubInfo);
                        SetReturnToProfile();
                        DoClose();
                    }
                }
            };
            // The club name arrives asynchronously. The row is already in the list, so the
            // callback fills Information and raises ProfileStatus on that row to refresh it. An
            // empty result or a failure leaves the row without information.
            ClubService.GetClubById(UserProfile.club_id, (status, clubinfos) =>
            {
                if (status == LoadingStatus.SUCCESS && clubinfos.Count > 0)
                {
                    (psevm.ProfileStatus as SimpleProfileStatus).Information = clubinfos[0].ClubDisplayName;
                    psevm.RaisePropertyChanged(() => psevm.ProfileStatus);
                }
            });

            tList.Add(psevm);
        }
        else
        {
            ProfileStatusElementViewModel psevm = new ProfileStatusElementViewModel()
            {
                ProfileStatus = new SimpleProfileStatus()
                {
                    IconName = "social",
                    Title = "No Club Yet",
                    Information = IsMe ? "View Clubs" : string.Empty
                }
            };

            // Only the player's own profile gets a clickable link to the club finder. For another
            // player the row is plain text with an empty Information value.
            if (IsMe)
            {
                (psevm.ProfileStatus as SimpleProfileStatus).OnClickAction = () =>
                {
                    _StatusClicked = true;
                    GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ClubFind);
                    DoClose();
                };
                psevm.ProfileStatus.OverrideInfoIcon = "link";
            }

            tList.Add(psevm);
        }

        //Profile
        ProfileStatusElementViewModel p1 = new ProfileStatusElementViewModel();
        p1 = new ProfileStatusElementViewModel()
        {
            ProfileStatus = new SimpleProfileStatus()
            {
                IconName = "profile",
                Title = "Fashionista Since",
                Information = UserProfile.first_install_date
            }
        };
        tList.Add(p1);

        //sales
        p1 = new ProfileStatusElementViewModel();
        // The player's own profile shows the best record together with today's gain from
        // preferences, and clicking goes to the sales report before returning to the profile.
        // Another player's profile shows only the stored best record.
        if (IsMe)
        {
            p1.ProfileStatus = new MutliRowProfileStatus()
            {
                Title = "Sales",
                StatusDic = new Dictionary<string, SimpleProfileStatus>()
                {
                    {
                        "Record",
                        new SimpleProfileStatus()
                        {
                            IconName = "icon_salesrecord",
                            Title = "Best Sales Record",
                            Information = UserProfile.best_sales_record
                        }
                    },
                    {
                        "Today",
                        new SimpleProfileStatus()
                        {
                            IconName = "icon_sales",
                            Title = "Today",
                            Information = GameController.Instance.FurnitureService.GetTodayGainInPreferences().ToString()
                        }
                    }
                },
                OnClickAction = () =>
                {
                    _StatusClicked = true;
                    GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SalesReport);
                    SetReturnToProfile();
                    DoClose();
                }
            };
        }
        else
        {
            p1.ProfileStatus = new SimpleProfileStatus()
            {
                IconName = "icon_contest_result",
                Title = "Best Sales Record",
                Information = UserProfile.best_sales_record,
            };
        }
        tList.Add(p1);

        //Challenge
        p1 = new ProfileStatusElementViewModel();
        // challenges_score is a string, so "0" means no challenge results. The lock icon appears
        // only on the player's own profile while contests are locked, and Information is empty in
        // every case.
        if (UserProfile.challenges_score == "0")
        {
            p1.ProfileStatus = new MutliRowProfileStatus()
            {
                Title = "Challenges",
                StatusDic = new Dictionary<string, SimpleProfileStatus>()
                {
                    {
                          "No Challenge results yet",
                          new SimpleProfileStatus()
                          {
                             IconName = "show",
                             Title = "No Challenge results yet",
                             Information = IsMe && GameController.Instance.UserDataService.IsContestUnlocked ? string.Empty : string.Empty,
                             OverrideInfoIcon = IsMe && GameController.Instance.UserDataService.IsContestUnlocked ? string.Empty : IsMe ? "lock_white" : string.Empty,
                             OnClickAction = () =>
                             {
                                 if (IsMe && GameController.Instance.UserDataService.IsContestUnlocked)
                                 {

                                 }
                             }
                         }
                     }
                }
            };
        }
        else
        {
            // A ranking of "0" means no result for that contest type. Otherwise the rank is
            // prefixed with #, so for example "3" shows as "#3", and an overall score of "87"
            // shows as "87%".
            p1.ProfileStatus = new MutliRowProfileStatus()
            {
                Title = "Challenges",
                StatusDic = new Dictionary<string, SimpleProfileStatus>()
                {
                    {
                        "Overall Score",
                        new SimpleProfileStatus()
                        {
                            IconName = "show",
                            Title = "Overall Score",
                            Information = UserProfile.challenges_score + "%"
                        }
                    },
                    {
                        "Best Fashion Result",
                        new SimpleProfileStatus()
                        {
                            IconName = "icon_fashion_contest",
                            Title = UserProfile.best_fashion_ranking == "0" ? "No Fashion Result yet" : "Best Fashion Result",
                            Information = UserProfile.best_fashion_ranking == "0" ? string.Empty : "#" + UserProfile.best_fashion_ranking
                        }
                    },
                    {
                        "Best Boutique Result",
                        new SimpleProfileStatus()
                        {
                            IconName = "icon_boutique_contest",
                            Title = UserProfile.best_boutique_ranking == "0" ? "No Boutique Result yet" : "Best Boutique Result",
                            Information = UserProfile.best_boutique_ranking == "0" ? string.Empty : "#" + UserProfile.best_boutique_ranking
                        }
                    },
                    {
                        "Best Makeup Result",
                        new SimpleProfileStatus()
                        {
                            IconName = "icon_makeup_contest",
                            Title = UserProfile.best_makeup_ranking == "0" ? "No Makeup Result yet" : "Best Makeup Result",
                            Information = UserProfile.best_makeup_ranking == "0" ? string.Empty : "#" + UserProfile.best_makeup_ranking
                        }
                    }
                }
            };
        }
        // Only the challenges row carries this action. When the element invokes it,
        // IsProfileStatusCreated becomes true.
        p1.OnCreatedAction = () =>
            {
                IsProfileStatusCreated = true;
            };
        tList.Add(p1);

        //Staff
        p1 = new ProfileStatusElementViewModel();
        // The total is the number of local characters of type staff minus one. For example, 6
        // staff entries and staff_owned "2" show "2 of 5". The count comes from the local player's
        // data even when another profile is shown.
        p1.ProfileStatus = new SimpleProfileStatus()
        {
            IconName = "icon_staff",
            Title = "Staff Owned",
            Information = UserProfile.staff_owned + " of " +
       (GameController.Instance.UserDataService.CharacterList.Where(x => x.CharacterType == "staff").Count() - 1).ToString()
        };
        tList.Add(p1);

        ProfileStatusList = tList;
    }

    public void UpdateBoutiqueSales()
    {
    }

    /// <summary>
    /// Called directly or as the download completion callback. The camera and idle animation start
    /// only while contact info is hidden. Heel height is adjusted again after equipping, because
    /// the equipped items come after the earlier adjustment.
    /// </summary>
    public void WearCharacterCloths()
    {
        if (!IsContactInfoEnabled)
        {
            GameController.Instance.TurnOnDialogCamera();
            _Character.PlayIdleAnimation(UserProfile.face_animation_asset_path, UserProfile.body_animation_asset_path);
        }
        _Character.EquipmentController.EquipAllItems(_Character.GetWearCloth(_UserProfile.wearing_list), true);
        _Character.EquipmentController.ReloadJsonItems(CosmeticPart.All, true);
        _Character.EquipmentController.AdjustHeelHeight();
    }

    private ICommand _ConnectFacebookCommand;

    public ICommand ConnectFacebookCommand
    {
        get
        {
            // Created once and cached. The edit and portfolio commands below create a new
            // MvxCommand on every get.
            return _ConnectFacebookCommand ?? (_ConnectFacebookCommand = new MvxCommand(DoConnectFacebook));
        }
    }

    private void DoConnectFacebook()
    {
    }

    private ICommand _DisconnectFacebookCommand;

    public ICommand DisconnectFacebookCommand
    {
        get
        {
            return _DisconnectFacebookCommand ?? (_DisconnectFacebookCommand = new MvxCommand(DoDisconnectFacebook));
        }
    }

    private void DoDisconnectFacebook()
    {
        // The flag is cleared before logging out. OnMeChanged may still update it afterwards.
        ConnectedFacebook = false;
        FacebookService.LogOut();
    }

    public ICommand EditNameFinishCommand
    {
        get
        {
            return new MvxCommand<string>(DoEditNameFinish);
        }
    }

    /// <summary>
    /// The length is checked on the raw input, before emoji removal, so emoji count toward the
    /// limit. On a rejected name, raising UserProfile rebinds the field to the stored name, and the
    /// camera stays off while the alert is shown. An unchanged or empty name returns silently. The
    /// update is sent as a clone, so both profiles change only after success.
    /// </summary>
    private void DoEditNameFinish(string name)
    {
        if (name.Length > DynamoDBService.MAX_NAME_LIMIT)
        {
            RaisePropertyChanged(() => UserProfile); //back to previous name
            GameController.Instance.TurnOffDialogCamera();
            ShowAlert(AlertFactory.CreateAttentionAlert(string.Format("Max {0} characters (now {1})", DynamoDBService.MAX_NAME_LIMIT, name.Length)), () =>
            {
                GameController.Instance.TurnOnDialogCamera();
            });
            return;
        }

        name = FilterService.RemoveEmoji(name, true);
        if(!FilterService.IsValidString(name))
        {
            RaisePropertyChanged(() => UserProfile); //back to previous name
            GameController.Instance.TurnOffDialogCamera();
            ShowAlert(AlertFactory.CreateAttentionAlert(string.Format("Please try a different name.")), () =>
            {
                GameController.Instance.TurnOnDialogCamera();
            });
            return;
        }

        if (name.Equals(UserProfile.user_display_name) || string.IsNullOrEmpty(name))
            return; //no change


        LoadStatus = LoadingStatus.LOADING;
        UserProfile tempProfile = UserProfile.Clone();
        tempProfile.user_display_name = name;

        DynamoDBService.UpdateUserName(tempProfile, (status, msg) =>
        {
            // LoadStatus takes the result status in both branches, which ends the loading state.
            LoadStatus = status;

            if (status == LoadingStatus.SUCCESS)
            {
                OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Update_Name", int.Parse(DynamoDBService.MyUserProfile.user_level));

                ChatService.SendUpdateClubInfo();
                // Every club the player has requested also gets an UPDATE_CLUB message, in
                // addition to the general club info update.
                foreach (string clubId in DynamoDBService.MyUserProfile.request_club_ids)
                {
                    ChatService.PublishSingleMsg(clubId, new ChatInfo()
                    {
                        MessageType = ChatType.UPDATE_CLUB
                    });
                }

                DynamoDBService.MyUserProfile.user_display_name = tempProfile.user_display_name;
                UserProfile.user_display_name = tempProfile.user_display_name;
                RaisePropertyChanged(() => UserProfile); //force reload
            }
            else
            {
                GameController.Instance.TurnOffDialogCamera();
                ShowAlert(AlertFactory.CreateAttentionAlert(msg), () =>
                {
                    GameController.Instance.TurnOnDialogCamera();
                });
            }
        });
    }

    public ICommand EditDescriptionFinishCommand
    {
        get
        {
            return new MvxCommand<string>(DoEditDescriptionFinish);
        }
    }

    /// <summary>
    /// Works like name editing, but a blank or whitespace-only status is sent as the string "none".
    /// On success it is turned back into an empty string locally. The comparison with the stored
    /// message happens after that substitution.
    /// </summary>
    private void DoEditDescriptionFinish(string statusMessage)
    {
        if (statusMessage.Length > DynamoDBService.MAX_STATUS_MSG_LIMIT)
        {
            RaisePropertyChanged(() => UserProfile); //back to previous description
            GameController.Instance.TurnOffDialogCamera();
            ShowAlert(AlertFactory.CreateAttentionAlert(string.Format("Max {0} characters (now {1})", DynamoDBService.MAX_STATUS_MSG_LIMIT, statusMessage.Length)), () =>
            {
                GameController.Instance.TurnOnDialogCamera();
            });
            return;
        }

        statusMessage = FilterService.RemoveEmoji(statusMessage, false);
        if(!FilterService.IsValidString(statusMessage))
        {
            RaisePropertyChanged(() => UserProfile); //back to previous description
            GameController.Instance.TurnOffDialogCamera();
            ShowAlert(AlertFactory.CreateAttentionAlert(string.Format("Please try another status.")), () =>
            {
                GameController.Instance.TurnOnDialogCamera();
            });
            return;
        }

        if (string.IsNullOrEmpty(statusMessage.Trim()))
        {
            statusMessage = "none";
        }

        if (statusMessage.Equals(UserProfile.status_message))
            return;

        LoadStatus = LoadingStatus.LOADING;
        UserProfile tempProfile = UserProfile.Clone();
        // The clone sent for this update carries an empty display name and only the new status
        // message.
        tempProfile.user_display_name = string.Empty;
        tempProfile.status_message = statusMessage;

        DynamoDBService.UpdateUserDescription(tempProfile, (status, msg) =>
        {
            LoadStatus = status;

            if (status == LoadingStatus.SUCCESS)
            {
                OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Update_Description", int.Parse(DynamoDBService.MyUserProfile.user_level));

                ChatService.SendUpdateClubInfo();
                foreach (string clubId in DynamoDBService.MyUserProfile.request_club_ids)
                {
                    ChatService.PublishSingleMsg(clubId, new ChatInfo()
                    {
                        MessageType = ChatType.UPDATE_CLUB
                    });
                }

                if (tempProfile.status_message.Equals("none"))
                    tempProfile.status_message = string.Empty;

                // Writes the same value to the shown profile and to the player's own cached
                // profile, then raises UserProfile so the view rebinds.
                UserProfile.status_message = DynamoDBService.MyUserProfile.status_message = tempProfile.status_message;
                RaisePropertyChanged(() => UserProfile);
            }
            else
            {
                GameController.Instance.TurnOffDialogCamera();
                ShowAlert(AlertFactory.CreateAttentionAlert(msg), () =>
                {
                    GameController.Instance.TurnOnDialogCamera();
                });
            }
        });
    }

    public ICommand EditContactInfoFinishCommand
    {
        get
        {
            return new MvxCommand<string>(DoEditContactInfoFinish);
        }
    }

    /// <summary>
    /// Returns early when the input equals the stored contact info. Blank input becomes "none"
    /// before the length check, and "none" becomes empty again locally on success. Invalid text
    /// shows an alert without toggling the camera or rebinding. On failure, only LoadStatus is
    /// updated.
    /// </summary>
    private void DoEditContactInfoFinish(string info)
    {
        if (string.Equals(info, DynamoDBService.MyUserProfile.contact_info)) return;

        if (string.IsNullOrEmpty(info.Trim()))
        {
            info = "none";
        }

        if (info.Length > DynamoDBService.MAX_CONTACT_INFO_LIMIT)
        {
            RaisePropertyChanged(() => UserProfile); //back to previous info
            GameController.Instance.TurnOffDialogCamera();
            ShowAlert(AlertFactory.CreateAttentionAlert(string.Format("Max {0} characters (now {1})", DynamoDBService.MAX_CONTACT_INFO_LIMIT, info.Length)), () =>
            {
                GameController.Instance.TurnOnDialogCamera();
            });
            return;
        }

        if(!FilterService.IsValidString(info))
        {
            ShowAlert(AlertFactory.CreateAttentionAlert("We can't use that. Please try something different."));

            return;
        }

        LoadStatus = LoadingStatus.LOADING;

        string originalContact = DynamoDBService.MyUserProfile.contact_info;

        UserProfile tempProfile = UserProfile.Clone();
        tempProfile.contact_info = info;

        DynamoDBService.UpdateUserContactInfo(tempProfile, (status, msg) =>
        {
            LoadStatus = status;

            if (status == LoadingStatus.SUCCESS)
            {
                OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Update_Contact_Info", int.Parse(DynamoDBService.MyUserProfile.user_level));

                ChatService.SendUpdateClubInfo();

                if (string.Equals(tempProfile.contact_info, "none"))
                    tempProfile.contact_info = string.Empty;

                DynamoDBService.MyUserProfile.contact_info = tempProfile.contact_info;
                UserProfile.contact_info = tempProfile.contact_info;
                RaisePropertyChanged(() => UserProfile); //force reload
            }
        });
    }

    public ICommand UpdateProfilePicCommand
    {
        get
        {
            return new MvxCommand(DoUpdateProfilePic);
        }
    }

    private void DoUpdateProfilePic()
    {
    }

    public ICommand PortfolioDressupCommand
    {
        get
        {
            return new MvxCommand<string>(DoPortfolioDressup);
        }
    }

    /// <summary>
    /// Reads contest results from the loaded profile database through a new UserDataService and
    /// ContestService bound to Connection. Only fashion contests whose definitions exist are kept,
    /// with the highest ContestId first. The orientation set here decides IsLandscape in
    /// UpdatePortfolioElement.
    /// </summary>
    private void DoPortfolioDressup(string statusMessage)
    {
        if (Connection != null)
        {
            UserDataService userDataService = new UserDataService();
            userDataService.Connection = Connection;

            ContestService contestService = new ContestService(userDataService);

            // The viewed database's user id and level go to the error log channel.
            GameController.Instance.LogError("User: " + userDataService.UserData.UserId + ", Level: " + userDataService.UserData.UserLevel);

            ObservableCollection<PortfolioElementViewModel> newPortfolioList = new ObservableCollection<PortfolioElementViewModel>();

            Dictionary<int, Contest> contestList = contestService.ContestDictionary;

            /*
             * Only use fashion contest for Portfolio display
             */

            PorfolioList = new List<UserContest>(
                from x in contestService.UserContestDictionary
                where contestList.ContainsKey(x.Key) &&
                      contestList[x.Key].IsFashionContest
                select x.Value
                )
                .OrderByDescending(x => x.ContestId).ToList();
            _LastPortfolioOrentation = ScreenOrientation.Portrait;
        }
        else
        {
            GameController.Instance.LogError("Connection == null ");
        }
    }

    public ICommand PortfolioBoutiqueCommand
    {
        get
        {
            return new MvxCommand<string>(DoPortfolioBoutique);
        }
    }


    /// <summary>
    /// Same query as the fashion portfolio, filtered to boutique contests. It records landscape
    /// orientation, so the elements built next are marked landscape. Without a Connection nothing
    /// happens.
    /// </summary>
    private void DoPortfolioBoutique(string statusMessage)
    {
        if (Connection != null)
        {
            UserDataService userDataService = new UserDataService();
            userDataService.Connection = Connection;

            ContestService contestService = new ContestService(userDataService);

            Dictionary<int, Contest> contestList = contestService.ContestDictionary;

            PorfolioList = new List<UserContest>(
                from x in contestService.UserContestDictionary
                where contestList.ContainsKey(x.Key) && contestList[x.Key].IsBoutiqueContest
                select x.Value
                ).OrderByDescending(x => x.ContestId).ToList();

            _LastPortfolioOrentation = ScreenOrientation.LandscapeLeft;
        }
    }

    public ICommand PortfolioMakeupCommand
    {
        get
        {
            return new MvxCommand<string>(DoPortfolioMakeup);
        }
    }

    /// <summary>
    /// Same query filtered to makeup contests, with portrait orientation.
    /// </summary>
    private void DoPortfolioMakeup(string statusMessage)
    {
        if (Connection != null)
        {
            UserDataService userDataService = new UserDataService();
            userDataService.Connection = Connection;

            ContestService contestService = new ContestService(userDataService);

            Dictionary<int, Contest> contestList = contestService.ContestDictionary;

            PorfolioList = new List<UserContest>(
                from x in contestService.UserContestDictionary
                where contestList.ContainsKey(x.Key) && contestList[x.Key].IsMakeupContest
                select x.Value
                ).OrderByDescending(x => x.ContestId).ToList();
            _LastPortfolioOrentation = ScreenOrientation.Portrait;
        }
    }

    public ICommand PortfolioDailyCommand
    {
        get
        {
            return new MvxCommand<string>(DoPortfolioDaily);
        }
    }

    /// <summary>
    /// Same query filtered to daily contests, with portrait orientation.
    /// </summary>
    private void DoPortfolioDaily(string statusMessage)
    {
        if (Connection != null)
        {
            UserDataService userDataService = new UserDataService();
            userDataService.Connection = Connection;

            ContestService contestService = new ContestService(userDataService);

            Dictionary<int, Contest> contestList = contestService.ContestDictionary;

            PorfolioList = new List<UserContest>(
                from x in contestService.UserContestDictionary
                where contestList.ContainsKey(x.Key) && contestList[x.Key].IsDailyContest
                select x.Value
                ).OrderByDescending(x => x.ContestId).ToList();
            _LastPortfolioOrentation = ScreenOrientation.Portrait;
        }
    }
    /// <summary>
    /// Expects an IList whose items are all UserContest, because Cast throws on any other item
    /// type. Contest definitions come from the global ContestService, and results without a
    /// definition are skipped. Blacklisted contests are built but not added. The whole collection
    /// is replaced at once.
    /// </summary>
    public void UpdatePortfolioElement(object o)
    {
        List<UserContest> portfolioList = ((IList)o).Cast<UserContest>().ToList();

        ObservableCollection<PortfolioElementViewModel> newPortfolioList = new ObservableCollection<PortfolioElementViewModel>();
        foreach (UserContest uc in portfolioList)
        {
            Contest contest = GameController.Instance.ContestService.GetContest(uc.ContestId);
            if (contest != null)
            {
                PortfolioElementViewModel pevm = new PortfolioElementViewModel()
                {
                    IsLandscape = _LastPortfolioOrentation == ScreenOrientation.LandscapeLeft,
                    OnClickEvent = OnPortfolioElementClicked,
                    URL = uc.SubmittedPath,
                    Title = contest.Title
                };

                int score = 0;
                pevm.Rank = uc.Ranking.ToString();
                // The score comes from the ranking, the number of entrants and the contest's base
                // percent. A score of 95 or more earns the cup, so 95 shows a cup and 94 does not.
                score = SellaZo.Services.ContestService.GetScore(uc.Ranking, uc.TotalUser, contest.BasePercent);
                pevm.Score = score.ToString();
                pevm.HasCup = score >= 95;
                pevm.Contest = contest;

                if (!contest.IsBlackListed)
                    newPortfolioList.Add(pevm);
            }
        }
        PortfolioElementList = newPortfolioList;
    }

    private void OnPortfolioElementClicked(BaseViewModel bvm)
    {
        SelectedPortfolio = (PortfolioElementViewModel)bvm;
    }

    private void OnLoadFinish(LoadingStatus status)
    {
        LoadStatus = status;
    }

    private ICommand _DisappearCommand;
    private ScreenOrientation _LastPortfolioOrentation;
    public List<UserContest> PorfolioList = new List<UserContest>();

    public ICommand DisappearCommand
    {
        get
        {
            return _DisappearCommand ?? (_DisappearCommand = new MvxCommand(DoDisappearCommand));
        }
    }

    private void DoDisappearCommand()
    {
    }

    /// <summary>
    /// Tracks the Facebook session while the panel is open: a non-null result marks the account as
    /// connected, and null marks it as disconnected.
    /// </summary>
    private void OnMeChanged(FacebookMeResult me)
    {
        GameController.Instance.LogWarning("OnMeChanged");
        if (me != null)
        {
            ConnectedFacebook = true;
        }
        else
        {
            ConnectedFacebook = false;
        }
    }

    /// <summary>
    /// Teardown order matters. The backup database is disconnected and the listener removed before
    /// UserProfile is cleared, and clearing it also makes a pending download callback skip its
    /// work. Camera depth is restored before the dialog character is removed.
    /// Parameter.PreviousState is read when no status row was clicked, so Init must have set
    /// Parameter.
    /// </summary>
    protected override bool DoClose()
    {
        if (_DatabaseManager != null && _DatabaseManager.IsConnected)
        {
            _DatabaseManager.Disconnect();
        }

        if (NeedRemoveProfileChanged)
            DynamoDBService.OnProfileChanged -= SecondInit;

        UserProfile = null;
        ProgressViewModel.HideDownlaodCommand.Execute(null);
        LoadStatus = LoadingStatus.IDLE;

        if (_Character != null)
        {
            GameController.Instance.DialogCamera.depth = _Depth;
            GameController.Instance.TurnOffDialogCamera();
            GameController.Instance.CharacterService.RemoveDialogCharacter(_Character);
        }

        GameController.Instance.CharacterService.ShowCharacters(true);

        // When the panel was opened from ClubFind, ClubFind is kept for the Dispose callback and
        // ClubInfo is queued. When it was opened from ClubInfo, ClubInfo is queued again.
        if (!_StatusClicked && DynamoDBService.SelectedProfile != null && CanEnqueueCallback)
        {
            if (Parameter.PreviousState.Equals(QueuePopupService.QueuePopupState.ClubFind.ToString()))
            {
                _BackPopup = QueuePopupService.QueuePopupState.ClubFind.ToString();
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ClubInfo);
            }
            if (Parameter.PreviousState.Equals(QueuePopupService.QueuePopupState.ClubInfo.ToString()))
            {
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ClubInfo);
            }
        }

        if (IsMe)
            DynamoDBService.UpdateUserLevel();

        // SelectedProfile is kept only when SetReturnToProfile queued the profile to reopen.
        if (!IsReturnToProfile)
            DynamoDBService.SelectedProfile = null;

        FacebookService.OnMeChanged -= OnMeChanged;
        GameController.Instance.IsProfilePanelShowing = false;
        return Close(this);
    }

    /// <summary>
    /// Runs the base disposal first, then reports _BackPopup, which is null unless DoClose set it,
    /// to the requesting caller, and finally runs OnDispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        RequestedBy.CallBack.Invoke(_BackPopup);

        if (!_StatusClicked && ChatService.IsConnected && string.IsNullOrEmpty(Parameter.PreviousState))
        {
        }
        OnDispose();
    }

    private Action OnDispose;

    /// <summary>
    /// DoClose must come first because it sets _BackPopup, which Dispose then hands to the
    /// requester.
    /// </summary>
    public void OnUIClosed()
    {
        DoClose();
        Dispose();
    }
}
