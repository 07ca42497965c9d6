/*
 * A settings screen view model for a Unity game built on MvvmCross: it exposes bound toggles,
 * labels and lazily created commands, and it runs the cloud backup, restore and Facebook binding
 * flows. The constructor reads sound state, builds the version label and the sorted style group
 * list, formats the last backup age and opens the main panel. The Facebook login paths end in
 * PrepareFacebookLogin, which compares the server profile with the local one. Restores download a
 * backup, overwrite the local databases and preferences, then quit the application. Async
 * callbacks are marshalled through UIThreadDispatcher before they touch bound state.
 */
using System;
using System.IO;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Diagnostics;
using EvdaFen.IO;
using EvdaFen.Services.Polljoy;
using EvdaFen.Threading;
using EvdaFen.UserService;
using SellaZo;
using SellaZo.Models.DB;
using SellaZo.Services;
using EvdaFen.CustomerService;
using Prime31;
using SQLite;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using UnityEngine;

public class SettingsViewModel : BaseNetworkViewModel
{
		/// <summary>
		/// UTC time of the last known backup. It is shown in the backup age label and passed to the
		/// restore confirmation alerts. It is seeded with the current time, so a caller that finds
		/// no newer value reports an age of about one minute.
		/// </summary>
		private DateTime LastBackupDateTime;


		public SettingsViewModel (UserDataService userDataService)
		{
				// Stored in UTC so it can be subtracted directly from UnbiasedTime's UTC now in
				// UpdateCloudeBackupTime.
				this.LastBackupDateTime = UnbiasedTime.Instance.Now().ToUniversalTime();

				this._restoreText = string.Empty;

				GameController.Instance.GetAdvancedSettings ();
				// Must be assigned before VersionNumber and UpdateCloudeBackupTime, because both
				// read from UserDataService.
				this.UserDataService = userDataService;
				// The MusicOn and SoundOn setters push to the sound service only when the value
				// differs, so seeding them from the service writes nothing back.
				this.MusicOn = GameController.Instance.SoundService.MusicOn;
				this.SoundOn = GameController.Instance.SoundService.SFXOn;
				// Produces, for example, "Version 2.5.0-17" when the application version is 2.5.0
				// and the app_db_version config value is 17.
				this.VersionNumber = string.Format("Version {0}-{1}",EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion,this.UserDataService.GetGeneralConfigValue(GeneralConfigType.app_db_version));

				// Fills the label at once from whatever backup data is already cached, before the
				// remote query below returns.
				this.UpdateCloudeBackupTime ();


				// The callback ignores the returned hashtable and just reformats the label on the
				// main thread, where the bound LastBackUpTime property is raised.
				StandardCloudBackupManager.GetLatestDynamo (delegate (Hashtable hash) {
                    UIThreadDispatcher.Instance.EnqueueOnMainThread (delegate {
                        this.UpdateCloudeBackupTime ();
                    });
                }, string.Empty, string.Empty);



				this.UpdateFacebookConnect(FacebookService.IsLoggedIn);

				OmgGoogleAnalyticsService.Instance.LogScreen ("Settings");

				var styleGroupList = GameController.Instance.SettingService.StyleGroupTypeList;
            // Ordering by StyleGroupId keeps the panel order fixed, whatever order the setting
            // service returns.
            styleGroupList = styleGroupList.OrderBy(x => x.StyleGroupId).ToList();

				List<StyleGroupElementViewModel> elementList = new List<StyleGroupElementViewModel>();

				foreach(var styleGroup in styleGroupList)
            {
                StyleGroupElementViewModel styleGroupElementViewModel = 
                    new StyleGroupElementViewModel(
                        styleGroup.Title, 
                        styleGroup.Url, 
                        styleGroup.Country1, 
                        styleGroup.Country2, 
                        styleGroup.Country3, 
                        styleGroup.Country4, 
                        styleGroup.GameBrowser);

                elementList.Add(styleGroupElementViewModel);
            }
            
            // The collection is built once here. Later edits to the source list are not reflected
            // unless StyleGroupList is reassigned.
            StyleGroupList = new ObservableCollection<StyleGroupElementViewModel>(elementList);


				// Starts with only the main panel visible.
				ShowMainPanel();
		}

	/// <summary>
	/// Sets the connect or disconnect label from the login state and the local profile. Being
	/// logged in under a Facebook id other than the one stored on the profile counts as a mismatch
	/// and forces a logout.
	/// </summary>
	private void UpdateFacebookConnect(bool isLoggedIn)
	{
		// A local user_id equal to "UserId" is the same literal PrepareFacebookLogin treats as an
		// unbound server profile. In that case the label depends only on whether FacebookId is
		// "none".
		if (DynamoDBService.MyUserProfile.user_id == "UserId") {
			FacebookConnect = (FacebookService.FacebookId != "none") ? "Facebook Disconnect (Backup & Transfer)" : "Facebook Connect (Backup & Transfer)";
				return;
		}
		if (isLoggedIn) {
				// The mismatch only applies when the profile already holds an id; a profile
				// facebook_id of "none" accepts any logged-in account.
				if (FacebookService.FacebookId != DynamoDBService.MyUserProfile.facebook_id && DynamoDBService.MyUserProfile.facebook_id != "none") {
						FacebookService.FacebookId = "none";
						FacebookService.LogOut ();
						FacebookConnect = "Facebook Connect (Backup & Transfer)";
						return;
				}
				FacebookConnect = "Facebook Disconnect (Backup & Transfer)";
		} else {
				FacebookConnect = "Facebook Connect (Backup & Transfer)";
		}
			
	}

	/// <summary>
	/// Builds LastBackUpTime. A newer cloud backup (a higher user_level than the local player)
	/// supplies the time from its upload_time; otherwise the manager's last local backup time is
	/// used, and failing that the field keeps its current value.
	/// </summary>
	private void UpdateCloudeBackupTime()
	{
		string lastBackUpTime = string.Empty;

		// "Not Yet" only when there is neither cached cloud data nor a recorded backup time.
		if (StandardCloudBackupManager.highestLevelData == null)
		{
			if (!StandardCloudBackupManager.LastBackupDateTime.HasValue)
			{
				lastBackUpTime = "Not Yet";
				LastBackUpTime = lastBackUpTime;
				return;
			}
		}

		int maxLevel = 0;

		if (StandardCloudBackupManager.highestLevelData != null) {
			// maxLevel stays 0 when there is no cloud data or no upload_time. The local level then
			// can't be lower, and the else branch is taken.
			if (StandardCloudBackupManager.highestLevelData["upload_time"] != null) {
				maxLevel = int.Parse (StandardCloudBackupManager.highestLevelData ["user_level"].ToString ());
			}
		} 


		// Example: local level 12 with a cloud backup at level 15 shows the cloud upload time;
		// local level 15 or more shows the last local backup time.
		if (this.UserDataService.UserData.UserLevel < maxLevel) {
            LastBackupDateTime = StandardCloudBackupManager.StringToDateTime ( StandardCloudBackupManager.highestLevelData ["upload_time"].ToString ());
		} else {
			if (StandardCloudBackupManager.LastBackupDateTime.HasValue) {
                LastBackupDateTime = StandardCloudBackupManager.LastBackupDateTime.Value;
			}


		}


		TimeSpan timeDiff = (UnbiasedTime.Instance.Now().ToUniversalTime() - LastBackupDateTime);

		// Examples: 1 day 3 h 20 min gives "1d3h20m ago"; 2 h 5 min gives "2h5m ago"; 45 min gives
		// "45m ago".
		if (timeDiff.Days > 0)
		{
			lastBackUpTime = string.Format("{0}d{1}h{2}m ago", timeDiff.Days, timeDiff.Hours, timeDiff.Minutes);
		}
		else if (timeDiff.Hours > 0)
		{
			lastBackUpTime = string.Format("{0}h{1}m ago", timeDiff.Hours, timeDiff.Minutes);
		}
		else
		{
			// Math.Max keeps the minimum at "1m ago", so a gap under a minute, or a negative gap
			// from a backup time ahead of now, still shows one minute.
			lastBackUpTime = string.Format("{0}m ago", Math.Max(timeDiff.Minutes, 1));
		}

		LastBackUpTime = lastBackUpTime;
	}
	

		#region Setting Panels

		/// <summary>
		/// ShowMain, ShowAdvanced and ShowGroups are set only through the Show...Panel methods
		/// below. Each of those methods clears the other two flags first, so at most one panel is
		/// flagged.
		/// </summary>
		private bool _showMainPanel;

		public bool ShowMain
		{
				get
				{
						return this._showMainPanel;
				}
				set
				{
						this._showMainPanel = value;
						this.RaisePropertyChanged<bool>(() => this.ShowMain);
				}
		}

		private bool _showAdvanced;

		public bool ShowAdvanced
		{
				get
				{
						return this._showAdvanced;
				}
				set
				{
						this._showAdvanced = value;
						this.RaisePropertyChanged<bool>(() => this.ShowAdvanced);
				}
		}

	private bool _showGroups;

		public bool ShowGroups
		{
				get
				{
						return this._showGroups;
				}
				set
				{
						this._showGroups = value;
						this.RaisePropertyChanged<bool>(() => this.ShowGroups);
				}
		}

		#endregion // Setting Panels

		#region Music Toggle

		private bool _musicOn;

		/// <summary>
		/// Bound toggle that mirrors the sound service's music flag; the setter raises change
		/// notification before forwarding the value.
		/// </summary>
		public bool MusicOn
		{
			get
			{
				return this._musicOn;
			}
			set
			{
				this._musicOn = value;
				this.RaisePropertyChanged<bool>(() => this.MusicOn);

				if (GameController.Instance.SoundService.MusicOn != value)
				{
					GameController.Instance.SoundService.MusicOn = value;
				}
			}
		}

		#endregion // Music Toggle

		#region SFX Toggle

		private bool _soundOn;

		/// <summary>
		/// Same pattern as MusicOn, for the sound effects flag.
		/// </summary>
		public bool SoundOn
		{
			get
			{
				return this._soundOn;
			}
			set
			{
				this._soundOn = value;
				this.RaisePropertyChanged<bool>(() => this.SoundOn);

				if (GameController.Instance.SoundService.SFXOn != value)
				{
					GameController.Instance.SoundService.SFXOn = value;
				}
			}
		}

		#endregion // SFX Toggle

		#region Restore Button
		/// <summary>
		/// Set by AdvancedButtonCommand from comparing the cloud backup level with the local level.
		/// </summary>
		private bool _showRestoreButton;

		public bool ShowRestoreButton
		{
			get
			{
				return this._showRestoreButton;
			}
			set
			{
				this._showRestoreButton = value;
				this.RaisePropertyChanged<bool> (() => this.ShowRestoreButton);
			}
		}

		#endregion // Restore Button

		#region Reset Button

		/// <summary>
		/// Read-only and never raised, so a binding only sees the value current when the view reads
		/// it.
		/// </summary>
		public bool ShowResetButton
		{
			get { return GameController.Instance.IsConfirmedCheat; }
		}
		#endregion //Reset Button

		#region Restore Button
		private string _restoreText;

		public string RestoreText
		{
			get
			{
				return this._restoreText;
			}
			set
			{
				this._restoreText = value;
				this.RaisePropertyChanged<string> (() => this.RestoreText);
			}
		}

		#endregion // Restore Button

		#region Confirm Gem Purcahse Toggle

        /// <summary>
        /// The confirmation toggles below pass straight through to GameController. They raise no
        /// change notification, so a view bound to them won't refresh if GameController changes the
        /// value elsewhere.
        /// </summary>
        public bool ConfirmGemPurchase
        {
            get 
            { 
                return GameController.Instance.ConfirmGemSpend;                
            }
            set
            {
				GameController.Instance.ConfirmGemSpend = value;
                
			}
        }

        public bool ConfirmCoinPurchase
        {
            get
            {
                return GameController.Instance.ConfirmCoinSpend;
            }
            set
            {
                GameController.Instance.ConfirmCoinSpend = value;
            }
        }

        public bool ConfirmGemSlotPurchase
        {
            get
            {
                return GameController.Instance.ConfirmGemSlotPurchase;
            }
            set
            {
                GameController.Instance.ConfirmGemSlotPurchase = value;
            }
        }
        public bool ConfirmQuickSell
        {
            get
            {
                return GameController.Instance.ConfirmQuickSell;
            }
            set
            {
                GameController.Instance.ConfirmQuickSell = value;
            }
        }
        public bool ConfirmGemLookPurchases
        {
            get
            {
                return GameController.Instance.ConfirmGemLookPurchases;
            }
            set
            {
                GameController.Instance.ConfirmGemLookPurchases = value;
            }
        }
        public bool ConfirmOrderUnlock
        {
            get
            {
                return GameController.Instance.ConfirmOrderUnlock;
            }
            set
            {
                GameController.Instance.ConfirmOrderUnlock = value;
            }
        }


        public bool ConfirmExpandToggle
        {
            get
            {
                return GameController.Instance.ConfirmExpandToggle;
            }
            set
            {
                GameController.Instance.ConfirmExpandToggle = value;
            }
        }

		#endregion // Confirm Gem Purcahse Toggle

		#region No Furniture To Sell Notification Toggle

		/// <summary>
		/// Pass-through to GameController, with no change notification, like the confirmation
		/// toggles.
		/// </summary>
		public bool NoFurnitureToSellNotification
		{
			get
			{
				return GameController.Instance.NoFurnitureToSellNotify;
			}
			set
			{
				GameController.Instance.NoFurnitureToSellNotify = value;
			}
		}

		#endregion //No Furniture To Sell Notification Toggle

		#region remove furnitures on store page even they are in stock
		public bool RemoveFurnitureWithStock
		{
			get
			{
				return GameController.Instance.RemoveFurnitureWithStock;
			}
			set
			{
				GameController.Instance.RemoveFurnitureWithStock = value;
			}
		}
		#endregion // remove furnitures on store page even they are in stock

		#region Store List

		private ObservableCollection<StyleGroupElementViewModel> _styleGroupList;

    	public ObservableCollection<StyleGroupElementViewModel> StyleGroupList
		{
			get
			{
				return this._styleGroupList;
			}
			set
			{
				this._styleGroupList = value;
                this.RaisePropertyChanged<ObservableCollection<StyleGroupElementViewModel>>(() => this.StyleGroupList);
			}
		}
		#endregion //Store List

		#region Credits Toggle

		private bool _showCredits;

		/// <summary>
		/// Besides driving the credits view, DoClose checks this flag to decide whether Back closes
		/// only the credits.
		/// </summary>
		public bool ShowCredits
		{
			get
			{
				return this._showCredits;
			}
			set
			{
				this._showCredits = value;
				this.RaisePropertyChanged<bool>(() => this.ShowCredits);
			}
		}

		#endregion // Credits Toggle

		#region Facebook Login

		private ICommand _FacebookLoginCommand;

		public ICommand FacebookLoginCommand
		{
			get
			{       
				// Commands are created on first access and cached, so every binding gets the same
				// instance; the rest of the commands follow this pattern.
				_FacebookLoginCommand = _FacebookLoginCommand ?? new MvxCommand(FacebookLogin);
				return _FacebookLoginCommand;
			}
		}

		private ICommand _FacebookLoginInfoCommand;

		public ICommand FacebookLoginInfoCommand
		{
			get
			{       
				_FacebookLoginInfoCommand = _FacebookLoginInfoCommand ?? new MvxCommand(FacebookInfoPressed);
				return _FacebookLoginInfoCommand;
			}
		}

		/// <summary>
		/// Restores the highest-level cloud backup. It downloads the backup folder named by
		/// backup_path, overwrites the local databases and player prefs, flags recovery mode and
		/// quits. With no argument it uses the cached highestLevelData.
		/// </summary>
		public void GetHighestLevelUserDB (Hashtable hashtable = null)
		{
			if (hashtable == null) {
				hashtable = StandardCloudBackupManager.highestLevelData;
			}

			LoadStatus = LoadingStatus.LOADING;

			// The download URL is the server URL plus "user_db_backup/" plus the backup_path
			// entry. The callback receives a local folder holding the downloaded files.
			StandardCloudBackupManager.GetLatestS3 (EvdaFen.Net.HttpRequest.ServerUrl + "user_db_backup/" + hashtable ["backup_path"], delegate(string tempPath) {


                
				UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate {

					// The shared database connection is closed before its files are overwritten
					// below.
					DatabaseManager db = Mvx.GetSingleton<DatabaseManager>();
					db.Disconnect ();

					var files = Directory.GetFiles (tempPath);

					foreach (string file in files) {
						var file2 = Path.GetFileName (file);

		                // The player prefs file is copied to the secure documents folder as well.
		                // A failed copy is logged and the loop goes on to the next file.
		                if (file2.Equals("playerPrefs.txt"))
                        {
                            try
                            {
                                GameController.Instance.LogError ("Copying playerPrefs");
                                var playerPrefTempPath = StoragePath.Instance.GetSecureDocumentPath ("playerPrefs.txt");
                                File.Copy (file, playerPrefTempPath, true);
                            }
                            catch (Exception e)
                            {
                                Debug.LogError ("File copy failed:" + e.Message);
                            }                            
                        }

						// Every .db file overwrites the file of the same name in the secure
						// documents folder, and a new user.db manager, with app.db attached, is
						// set up for each one.
						if (file2.EndsWith (".db")) {
							Debug.Log ("Copying:" + file2);
							var path = StoragePath.Instance.GetSecureDocumentPath (file2);

							try{
								File.Copy (file, path, true);
							}catch (Exception e) {
								Debug.LogError ("File copy failed:" + e.Message);
							}

							try{
								DatabaseManager userDB = new DatabaseManager ();
								userDB.Name = "user.db";
								userDB.AttachmentNames = new string[]{ "app.db"};
								// When this connection opens, the handler upgrades the user
								// database to the current application version and then
								// disconnects.
								userDB.Connected += (ISQLiteConnection connection) => {

									Debug.LogError ("connect!?");

		                            userDB.Upgrade(EvdaFen.ApplicationDetails.CurrentDetails.GetApplicationVersion());
									userDB.Disconnect();

									
								};
							}catch(Exception e){
								Debug.LogError ("user db connect error " + e.Message);
							}

						}
					}

					StatisticsService.LogTransferPlayerPreferences("settings-getHighestLevel");
					// The preference transfer, the RecoveryMode flag and the current Device_ID are
					// written and saved before Application.Quit ends the process.
					Setup.TransferPlayerPreferences(true);
					Preferences.Instance.SetBool("RecoveryMode", true);
		                Preferences.Instance.SetString("Device_ID", EvdaFen.SystemInfo.DeviceUniqueIdentifier);

		                Preferences.Instance.Save();

					Application.Quit();

				});
			});
		}

		/// <summary>
		/// Coroutine used when the player keeps the local progress instead of restoring another
		/// device's backup. It waits 1.5 seconds, then asks whether to upload the current progress.
		/// </summary>
		public IEnumerator UploadedCurrentProgress(UserProfile userProfile, string fbId)
		{
			yield return new ContinueAfterSeconds (1.5f);
			ShowAlert(
				AlertFactory.CreateUploadCurrentProgress(),
				delegate {
						// On confirmation, the server profile is rebound to this device. Only on
						// SUCCESS is it adopted locally, backed up under the Facebook id and used
						// to set the label. On any other status LoadStatus is left as it was.
						DynamoDBService.UpdateDeviceUniqueId(userProfile, delegate(LoadingStatus ls, string up) {
						if (ls == LoadingStatus.SUCCESS) {


							DynamoDBService.MyUserProfile = userProfile;
							DynamoDBService.MyUserProfile.UserId = userProfile.user_id;
							StandardCloudBackupManager.DailyBackup(this.UserDataService.UserData.UserLevel, fbId, string.Empty);
							FacebookService.FacebookId = fbId;

							UpdateFacebookConnect(true);
								LoadStatus = LoadingStatus.SUCCESS;
						}
					});
				},
				delegate {
					// Declining logs out of Facebook. If the local profile still holds a Facebook
					// id, that id is cleared on the device and on the server, and loading is
					// ended; if it already holds "none", LoadStatus is not changed.
					FacebookService.LogOut ();
					if(!string.Equals(DynamoDBService.MyUserProfile.facebook_id, "none"))
					{
						FacebookService.FacebookId = "none";
						DynamoDBService.MyUserProfile.facebook_id = "none";

						DynamoDBService.UpdateFacebookId(DynamoDBService.MyUserProfile, null);

						UpdateFacebookConnect(false);
						LoadStatus = LoadingStatus.SUCCESS;
					}


				});
		}

		/// <summary>
		/// Binds a Facebook id to the player by fetching the server profile for that id, with three
		/// outcomes. The same user_id as locally means just bind. A user_id of "UserId" means bind
		/// as new. Any other user_id means another device owns the account, so its latest backup is
		/// offered for restore.
		/// </summary>
		public void PrepareFacebookLogin(string facebookId = "", string facebookAcessToken = "")
		{
			EvdaFenCrashReporter.StaticLogBreadCrumbs ("prepare facebook login : " + facebookId);
			var fbId = facebookId;
            
            // Hide this from reachability test
			DynamoDBService.GetUserProfile(delegate(LoadingStatus loadingStatus, UserProfile userProfile) {
				if (loadingStatus == LoadingStatus.SUCCESS)
				{
					// Records both ids as a breadcrumb before the comparison below, so a later
					// crash report shows which branch was taken.
					EvdaFenCrashReporter.StaticLogBreadCrumbs (string.Format ("server {0}, local {1}", userProfile.user_id, DynamoDBService.MyUserProfile.user_id));


					if (userProfile.user_id != DynamoDBService.MyUserProfile.user_id)
					{
						//no previous device was found with this facebook id, lets just bind it now.
						if(userProfile.user_id == "UserId")
						{
							// The new-binding branch stores the id on the local profile and on the
							// server, then starts a backup under that id so the account has data
							// to restore later.
							DynamoDBService.MyUserProfile.facebook_id = fbId;

							DynamoDBService.UpdateFacebookId(DynamoDBService.MyUserProfile, null);

							StandardCloudBackupManager.DailyBackup(this.UserDataService.UserData.UserLevel, fbId, string.Empty);
							FacebookService.FacebookId = fbId;
							UpdateFacebookConnect(true);

							LoadStatus = LoadingStatus.SUCCESS;
						}
						else
						{
							// Queries the other device's latest backup, using that profile's
							// device id and Facebook id.
							StandardCloudBackupManager.GetLatestDynamo(delegate(Hashtable hashtable) {

								LoadStatus = LoadingStatus.SUCCESS;

								if (hashtable != null) {

								
									int maxLevel = int.Parse (hashtable ["user_level"].ToString ());
									Debug.LogError ("   " + userProfile.user_id + "::" + hashtable ["backup_path"]);
									// The alert compares the backup's level with the local level
									// and shows the local LastBackupDateTime.
									Alert alert = AlertFactory.CreateCloudBackupConfrimAlert (maxLevel, this.UserDataService.UserData.UserLevel, LastBackupDateTime);
									ShowAlert (alert, 
									delegate {
	
										LoadStatus = LoadingStatus.LOADING;
										Debug.LogError ("   " + userProfile.user_id + "::" + hashtable ["backup_path"]);
	
										userProfile.facebook_id = fbId;
	
										// Accepting rebinds the server profile to this device
										// before downloading. A failed rebind stops the flow with
										// FAIL, and the local files are not touched.
										DynamoDBService.UpdateDeviceUniqueId (userProfile, delegate(LoadingStatus ls, string up) {
											if (ls == LoadingStatus.SUCCESS) {
												DynamoDBService.MyUserProfile.UserId = userProfile.user_id;
	
												// On success this leads to GetHighestLevelUserDB,
												// which ends by quitting the application.
												GetHighestLevelUserDB (hashtable);
	
											} else {
												LoadStatus = LoadingStatus.FAIL;
											}
										});
	
									},
									delegate {
										// Declining the restore, or having no backup to restore,
										// falls through to the upload-current-progress prompt.
										UIThreadDispatcher.Instance.EnqueueOnMainThread(UploadedCurrentProgress(userProfile, fbId));
									});
								} else {
									UIThreadDispatcher.Instance.EnqueueOnMainThread(UploadedCurrentProgress (userProfile, fbId));
								}


							}, (userProfile.device_unique_id), (userProfile.facebook_id));
						}

					}
					else
					{
						//this same user.. no need to restore!
						EvdaFenCrashReporter.StaticLogBreadCrumbs ("same user profile id !!");
						Debug.Log ("same user profile id !!");
						DynamoDBService.MyUserProfile.facebook_id = fbId;

						DynamoDBService.UpdateFacebookId(DynamoDBService.MyUserProfile, null);

						StandardCloudBackupManager.DailyBackup(this.UserDataService.UserData.UserLevel, fbId, string.Empty);
						FacebookService.FacebookId = fbId;
						UpdateFacebookConnect(true);
						LoadStatus = LoadingStatus.SUCCESS;
					}
				}
				else
				{
					LoadStatus = LoadingStatus.FAIL;
				}

			}, fbId);
		}
        
		private void FacebookInfoPressed()
		{
			ShowAlert(AlertFactory.CreateFacebookInfo(), null, null);
		}

		/// <summary>
		/// Acts as a toggle: when not logged in it starts a login that ends in
		/// PrepareFacebookLogin, and when logged in it disconnects. In the Unity editor a fixed id
		/// is used and the Facebook SDK calls are skipped.
		/// </summary>
		private void FacebookLogin()
		{
			if (Application.isEditor)
			{
				LoadStatus = LoadingStatus.LOADING;
				if (!FacebookService.IsLoggedIn)
				{
					PrepareFacebookLogin("000000000");
				}
				else
				{
					FacebookService.FacebookId = "none";
					DynamoDBService.MyUserProfile.UserId = string.Empty;
					// The editor disconnect ends the loading state from the registration callback.
					Setup.RegisterSocialMediaService((loadingState) => LoadStatus = LoadingStatus.SUCCESS, true);
					UpdateFacebookConnect (false);
				}
			}
			else
			{
				FacebookService.SetSessionLoginBehavior();
				// A valid SDK session without a logged-in service only needs the user's graph.
				// Assigning OnMeChanged with = replaces any handlers already on it.
				if (FacebookCombo.isSessionValid() && !FacebookService.IsLoggedIn)
				{
					LoadStatus = LoadingStatus.LOADING;
					FacebookService.GetMyGraph();
					FacebookService.OnMeChanged = (me) => PrepareFacebookLogin(me.id);
					
				}
				else if (!FacebookService.IsLoggedIn)
				{
					LoadStatus = LoadingStatus.LOADING;
					// Full login: the success handler is one-shot. The failure handler ends the
					// loading state and unsubscribes it, so a later retry does not add a second
					// copy.
					FacebookService.OnLogInSuceeded += OnFacebookLoginSuccessChange;
					FacebookService.OnLoginFailure = delegate(P31Error error)
					{
						LoadStatus = LoadingStatus.SUCCESS;
						FacebookService.OnLogInSuceeded -= OnFacebookLoginSuccessChange;
						Debug.LogError("login failure!!! " + error.message);
					};
					FacebookService.LogIn();
				}
				else
				{
					EvdaFenCrashReporter.StaticLogBreadCrumbs ("is facebook login");
					Debug.Log ("Facebook service id : " + FacebookService.FacebookId);

					// Disconnect clears the Facebook id and the local profile's UserId, then
					// re-registers the social media service.
					FacebookService.LogOut();
					FacebookService.FacebookId = "none";
					DynamoDBService.MyUserProfile.UserId = string.Empty;
					Setup.RegisterSocialMediaService (null, true);

					UpdateFacebookConnect (false);
				}
			}
		}

		/// <summary>
		/// One-shot handler, subscribed after a full login. It passes the graph id and the current
		/// access token on, then unsubscribes itself.
		/// </summary>
		void OnMeChanged (Prime31.FacebookMeResult me)
		{
			Debug.Log ("on me change!!??");
			PrepareFacebookLogin(me.id, FacebookService.GetAccessToken());
			FacebookService.OnMeChanged -= OnMeChanged;
		}

		/// <summary>
		/// One-shot login success handler: it requests the user's graph and then waits for
		/// OnMeChanged.
		/// </summary>
		void OnFacebookLoginSuccessChange ()
        {
                Debug.Log ("OnLogInSuceeded");
                    FacebookService.GetMyGraph();
                    FacebookService.OnMeChanged += OnMeChanged;
                FacebookService.OnLogInSuceeded -= OnFacebookLoginSuccessChange;
		}

		#endregion // Facebook Login

		#region FAQCommand

		private ICommand _FAQCommand;

		public ICommand FAQCommand
		{
			get
			{       
				_FAQCommand = _FAQCommand ?? new MvxCommand(FAQ);
				return _FAQCommand;
			}
		}

		private void FAQ()
		{
			WebPageService.ShowWebView("https://faq.example/pub");
		}

		#endregion //FAQCommand

		#region Email Suggestions

		private ICommand _emailCommand;

		public ICommand EmailCommand
		{
			get
			{       
				_emailCommand = _emailCommand ?? new MvxCommand(Email);
				return _emailCommand;
			}
		}

		#endregion // Email Suggestions

		#region Credits

		private ICommand _creditsCommand;

		public ICommand CreditsCommand
		{
			get
			{       
				_creditsCommand = _creditsCommand ?? new MvxCommand(ShowCreditsPage);
				return _creditsCommand;
			}
		}

		#endregion // Credits

		#region Exit Game

		private ICommand _exitCommand;

		public ICommand ExitCommand
		{
			get
			{       
				_exitCommand = _exitCommand ?? new MvxCommand(Exit);
				return _exitCommand;
			}
		}

		private void Exit()
		{
			// Confirming exit schedules local notifications before quitting.
			ShowAlert(AlertFactory.CreateExitGameAlert(), new Action (() =>{
				NotificationController.ScheduleNotifications();
					Application.Quit();
			}), null);

		}

		#endregion // Exit Game

		/// <summary>
		/// The back button closes the credits view first and reports the close as handled. Only a
		/// second back leaves settings, clearing the panel flag and showing the characters again.
		/// </summary>
		protected override bool DoClose()
		{
			if (this.ShowCredits)
			{
				// Back button should close credits page before settings
				this.ShowCredits = false;
				OmgGoogleAnalyticsService.Instance.LogPrevScreen();
				return true;
			}
			OmgGoogleAnalyticsService.Instance.LogPrevScreen();
			GameController.Instance.IsSettingPanelShowing = false;
			GameController.Instance.CharacterService.ShowCharacters(true);
			return base.DoClose();
		}

		private void ShowMainPanel()
		{
			this.ShowAdvanced = false;
			this.ShowGroups = false;
			this.ShowMain = true;
		}

		private void ShowAdvancedPanel()
		{
			this.ShowMain = false;
			this.ShowGroups = false;
			this.ShowAdvanced = true;
		}

	private void ShowGroupsPanel()
	{
		this.ShowMain = false;
		this.ShowAdvanced = false;
		this.ShowGroups = true;
	}

		#region Polljoy test Title Button
        /// <summary>
        /// Requests a poll from the resolved poll service, passing the app version, player level,
        /// session, time since install, payer type and unique tag. The service is also passed as
        /// its own callback, so it must implement PolljoyDelegate or the cast throws.
        /// </summary>
        private void ShowHiddenPoll()
        {
            Debug.Log("getHIddenPoll , DeviceUniqueIdentifier:" + EvdaFen.SystemInfo.DeviceUniqueIdentifier + " first 10 : " + CustomerService.Instance.PollUniqueTag);
            var polljoyService = Mvx.Resolve<IPolljoyService>();
            if (polljoyService != null)
                polljoyService.GetPoll(EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion,
                    this.UserDataService.UserData.UserLevel, Polljoy.Session, PolljoyCore.getTimeSinceInstall(),
                    CustomerService.Instance.HasUserPay() ? PJUserType.PJPayUser : PJUserType.PJNonPayUser, CustomerService.Instance.PollUniqueTag, (PolljoyDelegate)polljoyService);
        }
		#endregion // Polljoy test Title Button

        private void Email()
        {
			// The attachment paths are evaluated when the email is sent. UserDbRefDataPath copies
			// the database at that moment.
			CustomerService.Instance.SendOtherSuggestionsEmail(EvdaFen.ApplicationDetails.CurrentDetails, EvdaFen.SystemInfo.DeviceUniqueIdentifier, null,
				new[]{UserDbRefDataPath(), 
					AppDelegate.DebugLog.LogFilePath, 
					AppDelegate.CoinLog.LogFilePath,
					AppDelegate.GemLog.LogFilePath,
					AppDelegate.VipPointLog.LogFilePath,
					AppDelegate.OldPurchaseLog.LogFilePath,
					AppDelegate.PurchaseLog.LogFilePath,
					AppDelegate.TimeLog.LogFilePath,
					StandardCloudBackupManager.PlayerPreferenceFileNamePath,
					StandardCloudBackupManager.PlayerPreferenceDBFileNamePath,
					StoragePath.Instance.GetSecureDocumentPath () + "/Loading.dbg"
				});
        }

        private void ShowCreditsPage()
        {
            this.ShowCredits = true;
        }

		/// <summary>
		/// Copies user.db over a "ref_data" file in the secure documents folder and returns that
		/// copy's path, so the email gets a snapshot rather than the live database file.
		/// </summary>
		public static string UserDbRefDataPath()
		{
			var path = StoragePath.Instance.GetSecureDocumentPath("ref_data");
			File.Copy(StoragePath.Instance.GetSecureDocumentPath("user.db"), path, true);
			return path;
		}

		#region Game Center Button

		private ICommand _gameCenterCommand;

		public ICommand GameCenterCommand
		{
			get
			{       
				_gameCenterCommand = _gameCenterCommand ?? new MvxCommand(GameCenter);
				return _gameCenterCommand;
			}
		}

		private void GameCenter()
		{
			// Game Center only shows a coming-soon alert.
			this.ShowAlert(AlertFactory.CreateComingSoonAlert(), null, null);
		}

		#endregion // Game Center Button

		#region Last Cloud Save Time

		private string _lasetBackUpTime;

		public string LastBackUpTime
		{
			get
			{
				return this._lasetBackUpTime;
			}
			set
			{
				this._lasetBackUpTime = value;		
                   this.RaisePropertyChanged<string>(() => this.LastBackUpTime);
			}
		}

		#endregion // Last Cloud Save Time

		#region Version Number 

		private string _versionNumber;

		public string VersionNumber
		{
			get
			{
				return this._versionNumber;
			}
			set
			{
				this._versionNumber = value;		
				this.RaisePropertyChanged<string>(() => this.VersionNumber);
			}
		}


		private string _facebookConnect;

		public string FacebookConnect
		{
			get
			{
				return this._facebookConnect;
			}
			set
			{
				this._facebookConnect = value;		
				this.RaisePropertyChanged<string>(() => this.FacebookConnect);
			}
		}


		#endregion //	Version Number

		#region Settings Title Button

		private ICommand _settingsTitleButtonCommand;
		public ICommand SettingsTitleButtonCommand
		{
			get
			{       
				_settingsTitleButtonCommand = _settingsTitleButtonCommand ?? new MvxCommand(() =>{
                    ShowHiddenPoll();
				});

				return _settingsTitleButtonCommand;
			}
		}

		#endregion //
	
	#region Store List Button
	
	private ICommand _styleGroupsButtonCommand;
	public ICommand StyleGroupsButtonCommand
	{
		get
		{       
			_styleGroupsButtonCommand = _styleGroupsButtonCommand ?? new MvxCommand(() =>{
								ShowGroupsPanel();
			});
			
			return _styleGroupsButtonCommand;
		}
	}
	
        #endregion // Store List Button

		#region Open Take Boutique Tutorial

		private ICommand _openTakeBoutiqueSnapshotPanelCommand;

        public ICommand OpenTakeBoutiqueSnapshotPanelCommand
        {
            get
            {
                _openTakeBoutiqueSnapshotPanelCommand = _openTakeBoutiqueSnapshotPanelCommand ?? new MvxCommand(()=>{
                    // The settings screen is closed before the main menu's snapshot command runs
                    // in Normal mode.
                    DoClose();
                    GameController.Instance.MainMenuViewModel.FirstOpenTakeBoutiqueSnapshotPanelAndHideUICommand.Execute(MainMenuViewModel.BoutiqueSnapshotMode.Normal);
                });
                return _openTakeBoutiqueSnapshotPanelCommand;
            }
        }
		#endregion//


        #region Advanced Button

	    private ICommand _advancedButtonCommand;

	    public ICommand AdvancedButtonCommand
	    {
		    get
		    {       
			    _advancedButtonCommand = _advancedButtonCommand ?? new MvxCommand(() =>
			    {
				    // Opening the advanced panel also decides whether to offer a restore. Example:
				    // local level 12 with a cloud backup at level 15 shows "Restore progress";
				    // level 15 or higher hides the button. When allBackups is null the button
				    // keeps its previous state.
				    ShowAdvancedPanel();
					if(StandardCloudBackupManager.allBackups != null) {
						if (StandardCloudBackupManager.highestLevelData != null && StandardCloudBackupManager.highestLevelData ["user_level"] != null) {
							int maxLevel = int.Parse (StandardCloudBackupManager.highestLevelData ["user_level"].ToString ());
						    
							if (this.UserDataService.UserData.UserLevel < maxLevel ) {
								ShowRestoreButton = true;
								RestoreText = "Restore progress";
							} else {
								ShowRestoreButton = false;
							}
						} else {
							ShowRestoreButton = false;
						}
				    }
                });
			    return _advancedButtonCommand;
		    }
	    }

		#endregion //Advanced Button

		#region Backup Info Button

		private ICommand _backupInfoCommand;

		public ICommand BackupHintsCommand
		{
			get
			{       
				_backupInfoCommand = _backupInfoCommand ?? new MvxCommand(() => {
					Alert alert = AlertFactory.CreateCloudBackupHintsAlert ();
					
					ShowAlert (alert, null, null);
				});
				return _backupInfoCommand;
			}
		}

	   	#endregion // Backup Info Button

		#region Back Button

		private ICommand _BackButtonToMainPanelCommand;
		
		public ICommand BackButtonToMainPanelCommand
		{
			get
			{       
				_BackButtonToMainPanelCommand = _BackButtonToMainPanelCommand ?? new MvxCommand(() =>
				{
					ShowMainPanel();
				});
				return _BackButtonToMainPanelCommand;
			}
		}
		
		#endregion // Back Button

		#region Restore Button

		private ICommand _restoreButtonCommand;
		
		public ICommand RestoreButtonCommand
		{
			get
			{       
				_restoreButtonCommand = _restoreButtonCommand ?? new MvxCommand(() =>
				{
					Debug.Log("Restore Button Clicked");
					// The restore button reuses the restore command below instead of holding its
					// own logic.
					SettingsRestoreDBCommand.Execute(null);
				});
				return _restoreButtonCommand;
			}
		}
		
		#endregion // Restore Button

		#region Reset Button

		private ICommand _resetButtonCommand;
		
		public ICommand ResetButtonCommand
		{
			get
			{       
				_resetButtonCommand = _resetButtonCommand ?? new MvxCommand(() =>
					{
						Debug.Log("Reset Button Clicked");
					    // The game is reset only after the player confirms the alert, through the
					    // main menu's ResetGameCommand.
					    ShowAlert(AlertFactory.CreateResetGameAlert(), () => 
					    {
					        GameController.Instance.MainMenuViewModel.ResetGameCommand.Execute(null);
					    }, null);
					});
				return _resetButtonCommand;
			}
		}

		#endregion // Reset Button


        #region SettingsRestoreDBCommand
        private ICommand _settingsRestoreDBCommand;

        public ICommand SettingsRestoreDBCommand
        {
            get
            {
                _settingsRestoreDBCommand = _settingsRestoreDBCommand ?? new MvxCommand(() =>
                    {
 						Debug.Log("Show restroedb!!!!!");
   						LoadStatus = LoadingStatus.LOADING;
						// The confirmation is shown only once backups have been listed.
						// highestLevelData must then hold a user_level, which
						// AdvancedButtonCommand checks before it shows the button that leads here.
						if (StandardCloudBackupManager.allBackups != null) {
							int userlevel = int.Parse (StandardCloudBackupManager.highestLevelData ["user_level"].ToString ());



							Alert alert = AlertFactory.CreateCloudBackupConfrimAlert (userlevel, this.UserDataService.UserData.UserLevel, LastBackupDateTime);



							LoadStatus = LoadingStatus.SUCCESS;
							ShowAlert (alert, delegate {
								// Called without an argument, so the restore uses the cached
								// highestLevelData.
								GetHighestLevelUserDB ();
							}, null);
						} 
                    });
                return _settingsRestoreDBCommand;
            }
        }
        #endregion
    }
