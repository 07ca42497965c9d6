/*
 * Builds the MvvmCross setup for the game: it creates the app and presenter, registers custom
 * binding names and target factories, and registers services as singletons. The statistics
 * collector is registered in the first-chance phase, so the last-chance phase can fetch it and
 * hand it to the bundle update and cross-promo services. The last-chance phase starts native
 * libraries, requests server time, registers ad and purchase services and copies old preferences
 * once. It also queues a main-thread coroutine that registers more services, one frame apart.
 * Social services are pre-registered by that coroutine, and RegisterSocialMediaService later
 * resolves them to connect chat and load the user profile.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Binding.BindingContext;

using EvdaFen;
using SQLite;
using UnityEngine;
using EvdaFen.IO;
using EvdaFen.UserService;
using EvdaFen.Diagnostics;
using EvdaFen.Net;
using EvdaFen.Threading;
using SellaZo.Services;
using SellaZo.Models.DB;
using EvdaFen.MvvmCross.Unity.Platform;

using EvdaFen.Services.Adcolony;
using EvdaFen.Services.Chartboost;
using System.Diagnostics;
using EvdaFen.Services.Polljoy;
using EvdaFen.Services.Tapjoy;
using EvdaFen.Services.SaveToGallery;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using RAIN.Memory;
using EvdaFen.Imaging.JpegTurbo;
using EvdaFen.IO.Compression.TinyInflater;
using Cirrious.MvvmCross.Binding.EvdaFen.Target;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Debug = UnityEngine.Debug;
using SystemInfo = EvdaFen.SystemInfo;

public class Setup : BaseSetup
{
	/// <summary>
	/// Starts true and is cleared by the first social registration that runs; after that, chat
	/// connects even when no preferred club ID is stored.
	/// </summary>
	static bool _SocialInitial = true;
    ApplicationSkin ApplicationSkin;
	/// <summary>
	/// Set by PreRegisterSocialMediaService; RegisterSocialMediaService reads its FacebookId and
	/// passes an empty string while this is still null.
	/// </summary>
	private static FacebookService facebookService;

	public Setup (AppDelegate applicationDelegate)
		: base(applicationDelegate)
	{
		ApplicationSkin = applicationDelegate.ApplicationSkin;
		// This is a static on HttpRequest, so the delegate's load location applies to all requests
		// from construction on.
		HttpRequest.CurrentLoadLocation = applicationDelegate.LoadLocation;
	}
	
	protected override Cirrious.MvvmCross.ViewModels.IMvxApplication CreateApp ()
	{
		return new App ();
	}
	
	protected override Cirrious.MvvmCross.Unity.Views.Presenters.IMvxUnityViewPresenter CreatePresenter ()
	{
		return new BaseViewPresenter (ApplicationDelegate);
	}	
	
	protected override void AddPluginsLoaders (MvxLoaderPluginRegistry registry)
	{
		base.AddPluginsLoaders (registry);
	}
	
	protected override void InitializeFirstChance ()
	{
		base.InitializeFirstChance ();
		// Registered in this earlier phase because InitializeLastChance fetches the collector with
		// Mvx.GetSingleton and needs it to be present.
		RegisterStatisticsService ();
	}

	protected override void InitializeLastChance ()
	{
		base.InitializeLastChance ();

        StatisticsCollector statisticsCollector = Mvx.GetSingleton<StatisticsCollector>();
        SystemInfo systemInfo = new SystemInfo();

        //設定螢幕為常亮
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // A failure in any native library init is logged, and startup goes on with the remaining
        // steps.
        try
        {
            InitLibraryEnumerator();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        // The request is asynchronous: only a SUCCESS result fills in the game and contest server
        // times, and any other state leaves both unchanged.
        DynamoDBService.GetServerTime((LoadingStatus state, System.DateTime time) =>
            {
                if (state == LoadingStatus.SUCCESS)
                {
                    GameTime.StartGameServerTime = time;
                    SellaZo.Services.ContestService.SocialServerTime = time;
                }
            });

		RegisterStateService ();
		RegisterBundleUpdateService (statisticsCollector);
		RegisterIapService ();
		RegisterPolljoyService ();
        RegisterAdColonyService();
		RegisterChartboostService ();
        RegisterSaveToGalleryService();

		// The result is discarded here. The Facebook ID is read from stored preferences, because
		// the Facebook service is only created later by the queued coroutine.
		DynamoDBService.GetUserProfile((status, userprofile) => { }, Preferences.Instance.GetString (UserConfigKey.facebookId), true, true);

		Mvx.RegisterSingleton<SellaZo.Services.OmgCrossPromoService> (new SellaZo.Services.OmgCrossPromoService (statisticsCollector));

		// Runs synchronously before the coroutine below, so the cloud backup lookup there already
		// sees the Facebook ID from any transferred preferences.
		TransferPlayerPreferences();
        
        // Only queued here; its steps run later on the main thread, with a frame between groups of
        // registrations.
        UIThreadDispatcher.Instance.EnqueueOnMainThread(PluginLoaderEnumerator());

        UIThreadDispatcher.Instance.EnqueueOnMainThread(() => { StatisticsCollector.Instance.SetIosAdvertisingIdentifier(); });

        // Any error in the country code check is swallowed so that it cannot interrupt startup.
        try
        {
            string countryCode = Preferences.Instance.GetString (UserConfigKey.CountryCode, UserConfigKey.ClientDefaultCountryCode);

            Debug.Log ("Client CC:" + countryCode);

            // A stored value equal to the default means no country is known yet. With nothing
            // saved, GetString returns the default, so a geolocation lookup starts if the network
            // is up, and a breadcrumb is logged either way.
            if (countryCode == UserConfigKey.ClientDefaultCountryCode) 
            {
                if (NetworkStatus.HaveNetwork)
                {
                    StatisticsCollector.Instance.GetGeoLocation ();
                }

                EvdaFenCrashReporter.StaticLogBreadCrumbs ("client country code is unknown and NetWork state is : " + NetworkStatus.HaveNetwork);
            }
        } catch (Exception)
        {
        }
	}

    /// <summary>
    /// The three wrappers are initialized in order; if one throws, the ones after it are skipped
    /// and the caller logs the exception.
    /// </summary>
    private void InitLibraryEnumerator()
    {
        TinyInflaterWrapper.InitLibrary();
        JpegTurboWrapper.InitLibrary();
        EvdaFen.Imaging.ImagingWrapper.InitLibrary();
    }

    /// <summary>
    /// Each WaitForEndOfFrame splits the work over successive frames. An exception that escapes a
    /// step would end the coroutine, so most of the later registrations catch and log their own
    /// errors.
    /// </summary>
    IEnumerator PluginLoaderEnumerator()
    {
        RegisterGooglePlayGameService ();
        yield return new WaitForEndOfFrame ();
        
        PreRegisterSocialMediaService ();
        yield return new WaitForEndOfFrame ();
        
        string USER_DB = StoragePath.Instance.GetSecureDocumentPath ("user.db");
        string deviceUniqueId = SystemInfo.DeviceUniqueIdentifier;
        string facebookId = Preferences.Instance.GetString(UserConfigKey.facebookId);
        
        Debug.Log (string.Format ("deviceUniqueId:{0},facebookId:{1}",deviceUniqueId,facebookId));
        // Asks for the latest cloud backup, keyed by the device ID together with the Facebook ID
        // stored in preferences.
        StandardCloudBackupManager.GetLatest (deviceUniqueId, facebookId);
        yield return new WaitForEndOfFrame ();
        
        RegisterMobileAppTrackerService ();
        yield return new WaitForEndOfFrame ();
        
        RegisterAdmobService ();
        RegisterTapjoyService ();
        RegisterAppLovin ();
        RegisterVungle ();
        yield return new WaitForEndOfFrame ();
    }

	/// <summary>
	/// Makes mainTexture the default binding property for these two types, so a binding that names
	/// no target property binds to the texture.
	/// </summary>
	protected override void FillBindingNames(IMvxBindingNameRegistry obj)
	{
		obj.AddOrOverwrite(typeof(MaterialChanger), "mainTexture");
        obj.AddOrOverwrite(typeof(UITexture), "mainTexture");
	}

	/// <summary>
	/// Maps property names on widget types to custom target bindings; each factory builds a new
	/// binding around the widget it is given.
	/// </summary>
	protected override void FillTargetFactories (IMvxTargetBindingFactoryRegistry registry)
	{
		registry.RegisterCustomBindingFactory<UISprite>("color", (sprite) => new UISpriteColorTargetBinding(sprite));
		registry.RegisterCustomBindingFactory<UIButton>("defaultColor", (button) => new UIButtonColorTargetBinding(button));
        registry.RegisterCustomBindingFactory<UITexture>("mainTexture", (mainTexture) => new MvxUITextureMainTextureTargetBinding(mainTexture));
	}
    
    protected override Cirrious.CrossCore.Platform.IMvxTrace CreateDebugTrace()
    {
        return new EvdaFen.MvvmCross.Unity.Platform.MvxDebugTrace();
    }
    
    void RegisterIapService ()
    {
		OmgIapService service = new OmgIapService ();
		Mvx.RegisterSingleton<OmgIapService> (service);
    }
	
	void RegisterStateService()
	{
		Mvx.RegisterSingleton<StateService> (new StateService ());
	}

	/// <summary>
	/// Init runs and the collector is attached before registration, so anything resolving the
	/// service gets one that is already set up.
	/// </summary>
	void RegisterBundleUpdateService (StatisticsCollector statisticsCollector)
	{
		OmgBundleUpdateService service = new OmgBundleUpdateService();
		service.Init ();
		service.SetLogEvent (statisticsCollector);
		Mvx.RegisterSingleton<OmgBundleUpdateService>(service);
	}

	/// <summary>
	/// Nothing is registered unless both the app ID and the signature are non-empty, so
	/// IChartboostService may not be resolvable.
	/// </summary>
	static void RegisterChartboostService()
	{
		string appId = EvdaFenApplicationDetails.CurrentDetails.ChartboostInfo.AppId;
		string appSignature = EvdaFenApplicationDetails.CurrentDetails.ChartboostInfo.AppSignature;
		if(!String.IsNullOrEmpty(appId) && !String.IsNullOrEmpty(appSignature))
		{
			ChartboostService service = new ChartboostService ();
			service.Init (appId, appSignature, true);
			Mvx.RegisterSingleton<IChartboostService> (service);
		}
	}

	void RegisterMobileAppTrackerService()
	{
	}
    
    /// <summary>
    /// Requests an interstitial at startup; an error is logged so the coroutine carries on to the
    /// remaining services.
    /// </summary>
    void RegisterAdmobService()
    {
        try
        {
            AdMobManager.Instance.RequestInterstital(EvdaFenApplicationDetails.CurrentDetails.AdmobInfo.InterstitialId, false);
        }
        catch(Exception e)
        {
            Debug.LogError(e);
        }
    }

	/// <summary>
	/// Connect is called before registration, so if it throws, the error is logged and
	/// TapjoyService is not registered.
	/// </summary>
	void RegisterTapjoyService ()
	{
        try
        {
        string appId = EvdaFenApplicationDetails.CurrentDetails.TapjoyInfo.AppId;

		TapjoyService service = new TapjoyService ();

		service.Connect (appId);
		Mvx.RegisterSingleton<TapjoyService> (service);
        }
        catch(Exception e)
        {
            Debug.LogError(e);
        }
	}

    void RegisterAppLovin ()
    {
        try
        {
            AppLovinService service = new AppLovinService(false);
            Mvx.RegisterSingleton<AppLovinService>(service);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

	/// <summary>
	/// LoadAd is called both when Init completes and after each finished ad, so a fresh ad is
	/// requested after every one that is shown.
	/// </summary>
	void RegisterVungle ()
	{
        try
        {
		string appId = EvdaFenApplicationDetails.CurrentDetails.VungleInfo.AppId;
		string[] placementIds = EvdaFenApplicationDetails.CurrentDetails.VungleInfo.PlacementIds; 

		//載入Vungle自建類別
		VungleService service = new VungleService();
		
		service.Init(appId, placementIds, () => { service.LoadAd();});
		service.OnAdFinish(()=>{service.LoadAd();} );
		Mvx.RegisterSingleton<VungleService>(service);
        }
        catch(Exception e)
        {
            Debug.LogError(e);
        }
	}

    /// <summary>
    /// Hooks the collector into the crash reporter, then registers a StatisticsService built from
    /// two one-element lists. Both lists hold this same collector, once as statistics collectable
    /// and once as event logger.
    /// </summary>
    static StatisticsCollector RegisterStatisticsService()
    {
        List<IEventLoggable> eventLoggableServiceCollection = new List<IEventLoggable>();
        List<IStatisticsCollectable> statisticsCollectableServiceCollection = new List<IStatisticsCollectable>();

        StatisticsCollector statisticsCollector = new StatisticsCollector (ApplicationDetails.CurrentDetails);
        Mvx.RegisterSingleton<StatisticsCollector> (statisticsCollector);
		EvdaFenCrashReporter.Instance.StatisticLogger = statisticsCollector;
        eventLoggableServiceCollection.Add(statisticsCollector);
        statisticsCollectableServiceCollection.Add(statisticsCollector);

        Mvx.RegisterSingleton<StatisticsService> (new StatisticsService (statisticsCollectableServiceCollection, eventLoggableServiceCollection));
        return statisticsCollector;
    }

    /// <summary>
    /// Unlike Chartboost and Polljoy, this service is registered without checking that its IDs are
    /// present.
    /// </summary>
    void RegisterAdColonyService()
    {
        string appVersion = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
        string appId = EvdaFenApplicationDetails.CurrentDetails.AdColonyInfo.AppId;
        string[] zoneIds = EvdaFenApplicationDetails.CurrentDetails.AdColonyInfo.ZoneIds;
        AdColonyService service = new AdColonyService();
        service.Init(appVersion, appId, zoneIds);
        Mvx.RegisterSingleton<IAdColonyService>(service);
    }

    /// <summary>
    /// A session starts and polls show automatically only when the app ID is non-empty; otherwise
    /// IPolljoyService is not registered.
    /// </summary>
    static void RegisterPolljoyService()
    {
        string appId = EvdaFenApplicationDetails.CurrentDetails.PolljoyInfo.AppId;
        if(!String.IsNullOrEmpty(appId))
        {
            PolljoyService service = new PolljoyService();
            service.StartSession(appId);
            service.AutoShowPoll = true;
            Mvx.RegisterSingleton<IPolljoyService>(service);
        }
    }

    /// <summary>
    /// Copies entries from the old playerPrefs.txt file and the old user.db UserConfig table into
    /// Preferences. The stored "Fix" key marks the copy as done, and force repeats it anyway.
    /// </summary>
    public static void TransferPlayerPreferences(bool force = false)
    {
        PreferencesDB prefDB = null;
        try
        {
            // With force false and "Fix" already stored, the method does nothing.
            if (!Preferences.Instance.HasKey("Fix") || force)
            {
                Debug.LogError("We should Transfer from the old preferences!!!");
                string PLAYER_FILE_PATH = StoragePath.Instance.GetSecureDocumentPath("playerPrefs.txt");
                string USER_DB = StoragePath.Instance.GetSecureDocumentPath("user.db");

                Stopwatch prefStopWatch = new Stopwatch();
                Stopwatch timer = new Stopwatch();
                timer.Start();
                
                prefDB = null;
                // When the store is database-backed, every write goes into a single transaction,
                // which is ended after "Fix" is set, or when the transfer fails.
                if (Preferences.Instance.GetImpl() is PreferencesDB)
                {
                    prefDB = (PreferencesDB)Preferences.Instance.GetImpl();
                    prefDB.BeginTransaction();
                }
                
                int counter = 0;
                // File entries are written first and user.db rows second, so a key present in both
                // ends up with the user.db value.
                if (File.Exists(PLAYER_FILE_PATH))
                {
					PreferencesFile prefile = new PreferencesFile ();

                    prefStopWatch.Start();
                    prefile.OpenOrCreate();
                    prefStopWatch.Stop();
                    
                    if (EvdaFen.IO.Preferences.Instance != null)
                    {
                        foreach (DictionaryEntry p in prefile.pref)
                        {
                            EvdaFen.IO.Preferences.Instance.SetString(p.Key.ToString(), 
                                                               p.Value.ToString());

                            counter++;
                        }
                    }
                }
                    
                if (File.Exists(USER_DB))
                {
                    ISQLiteConnection userConfigDB = new SQLiteConnection(USER_DB, false);
                    // CreateTable makes sure the table exists before it is queried, so an old
                    // database without it yields no rows.
                    userConfigDB.CreateTable<UserConfig>();
                    
                    ITableQuery<UserConfig> userConfigTable = userConfigDB.Table<UserConfig>();
                    var tableList = userConfigTable.ToList();
                    
                    if (EvdaFen.IO.Preferences.Instance != null) 
                    {
                        for (int i = 0; i < tableList.Count; i++) 
                        {
                        UserConfig userConfigItem = tableList[i];
                        Preferences.Instance.SetString(userConfigItem.Key, userConfigItem.Value);
                        }
                    }
                    
                    userConfigDB.Close();
                }

                // Written last, so a transfer that throws midway leaves "Fix" unset and is tried
                // again on the next call.
                Preferences.Instance.SetString("Fix", "1");
                if (Preferences.Instance.GetImpl() is PreferencesDB)
                {
                    PreferencesDB prefDB2 = (PreferencesDB)Preferences.Instance.GetImpl();
                    prefDB2.EndTransaction();
                    // Clearing prefDB stops the catch block from ending the same transaction a
                    // second time.
                    prefDB = null;
                }
                
                timer.Stop();
                UnityEngine.Debug.Log("Transfer time:" + timer.ElapsedMilliseconds);
                UnityEngine.Debug.Log("Read time:" + prefStopWatch.ElapsedMilliseconds + ":" + counter);
            }
        }
        catch (Exception)
        {
            // Exceptions are swallowed; the only handling is ending a transaction that was begun
            // and not yet ended.
            if (prefDB != null)
            {
                prefDB.EndTransaction();
            }
        }
    }

	/// <summary>
	/// Pre-register 是為了避免第一次登入時，註冊前 ViewModel 已經將 ClubService resolve 出來
	/// </summary>

	public static void PreRegisterSocialMediaService ()
	{
		try
		{
			// 先把單例註冊，因為 RAIN 的 ViewModel 可能會 Resolve 取得舊的資料，確定 ViewModel 沒有持有單例再註冊新的就不是問題了
			ClubService clubService = new ClubService ();
			ChatService chatService = new ChatService ();
			// Kept in the static field so RegisterSocialMediaService can pass its Facebook ID to
			// the profile request.
			facebookService = new FacebookService ();
			facebookService.Init();
			// The three services are registered only after all of them are built and Facebook Init
			// has run, so if any of those steps throws, none of them is registered.
			Mvx.RegisterSingleton<FacebookService> (facebookService);
			Mvx.RegisterSingleton<ClubService> (clubService);
			Mvx.RegisterSingleton<ChatService> (chatService);
		}
		catch (Exception e)
		{
			Debug.LogError (e);
		}
	}

	/// <summary>
	/// With transferPreferences the earlier preferences are copied over first (once, see
	/// TransferPlayerPreferences). Does nothing more when social features are off. It wires the chat analytics events, then on the
	/// main thread connects chat and fetches the user profile; callBack always runs on the main
	/// thread, on success only after the club status first arrives.
	/// </summary>
	public static void RegisterSocialMediaService (System.Action<LoadingStatus> callBack = null, bool getFromRedis = true, bool transferPreferences = false)
	{
		if (transferPreferences)
			TransferPlayerPreferences();
		if(GameController.Instance.IsSocialFeatureEnabled)
		{
		try 
		{	
			// Resolves the pre-registered instances. If a resolve fails, the error is only logged,
			// and callBack is never called.
			ClubService clubService = Mvx.Resolve<ClubService> ();
			ChatService chatService = Mvx.Resolve<ChatService> ();
			chatService.OnConnectedRealtime = () => 
			{
				OmgGoogleAnalyticsService.Instance.LogRealtimeWithEvent ("Social_Connect_RealtimeFramework", string.Empty);
			};
			chatService.OnDisconnectedRealtime = () => 
			{
				OmgGoogleAnalyticsService.Instance.LogRealtimeWithEvent ("Social_Disconnect_RealtimeFramework", string.Empty);
			};
			chatService.OnExceptionedRealtime = (ex) => 
			{
				// Any message containing "SSL" is logged under one label, "SSL issue"; other
				// messages are logged as they are.
				OmgGoogleAnalyticsService.Instance.LogRealtimeWithEvent ("Social_Exception_RealtimeFramework", ex.Message.Contains("SSL") ? "SSL issue" : ex.Message);
			};
			// ClubService 一定要在 DynamoDBService.GetUserProfile 之前初始化，不然在第一次啟動遊戲時會出問題因為 Observable 訂閱者還未初始化
			UIThreadDispatcher.Instance.EnqueueOnMainThread (() => 
			{
				// Chat connects if a preferred club ID is stored, or on any call after the first;
				// only a first call with no club ID skips the connect.
				if (!String.IsNullOrEmpty (clubService.PerferenceClubID) || !_SocialInitial)
				{
					GameController.Instance.LogWarning ("clubService.PerferenceClubID: " + clubService.PerferenceClubID);
					chatService.Connect (SystemInfo.DeviceUniqueIdentifier);
				}
				
				_SocialInitial = false;
				DynamoDBService.GetUserProfile (
					(status, userprofile) =>
					{
						UIThreadDispatcher.Instance.EnqueueOnMainThread (
							() =>
							{
								GameController.Instance.LogWarning (status + " USER PROFILE: " + userprofile.user_display_name);
								GameController.Instance.LogWarning (status + " CLUB: " + userprofile.club_id);
								if (status == LoadingStatus.SUCCESS) 
								{
									// csd is declared before it is assigned so the delegate can
									// pass itself to GetMyClub. On DISCONNECTED it fetches the
									// club again with the same handler, which then receives the
									// next status.
									ClubService.ClubStatusDelegate csd = null;
									csd = new ClubService.ClubStatusDelegate ((cs) => 
									{
										// callBack is queued on every status report, so it can run
										// more than once: for example, DISCONNECTED followed by
										// JOINNED runs it twice.
										UIThreadDispatcher.Instance.EnqueueOnMainThread (() => 
										{
											if (callBack != null)
											{
												callBack (status);
											}
										}); // make sure it get called in main thread
										
										GameController.Instance.LogWarning ("Club Status: " + cs);
										switch(cs)
										{
										case ClubStatus.JOINNED :break;
										case ClubStatus.NOCLUB :break;
										case ClubStatus.DISCONNECTED : clubService.GetMyClub (userprofile, csd); break;
										}
									});
									clubService.Init (userprofile, csd);//連結遊戲會自動登入Chat
								}
								else 
								{
									// For any status other than SUCCESS, the callback gets that
									// status at once and the club service is not initialized.
									if (callBack != null)
									{
										callBack (status);
									}
								}
							}); // make sure it get called in main thread
					}, facebookService != null ? facebookService.FacebookId : string.Empty, true, false);
			});
		}
		catch (Exception e)
		{
			Debug.LogError (e);
		}
		}
	}

    void RegisterSaveToGalleryService()
    {
        SaveToGalleryService saveToGalleryService = new SaveToGalleryService();
        Mvx.RegisterSingleton<ISaveToGalleryService>(saveToGalleryService);
    }

	public static void RegisterGooglePlayGameService ()
	{
		// Runs as the first step of the startup coroutine, before the social services are
		// pre-registered.
		GameController.Instance.Log("Register GooglePlayGameServices!!!!!!!");
		EvdaFen.Services.GooglePlayGameServices.GooglePlayGameServices googlePlayGameService = new EvdaFen.Services.GooglePlayGameServices.GooglePlayGameServices ();
		Mvx.RegisterSingleton<EvdaFen.Services.GooglePlayGameServices.IGooglePlayGameServices> (googlePlayGameService);
		try { 
			Mvx.RegisterSingleton<EvdaFen.Services.GooglePlayGameServices.IGooglePlayGameServices> (googlePlayGameService); 
		}
		catch (Exception e) 
		{
			Debug.LogError (e);
		}
	}
}
