/*
 * Drives the startup screen from launch until the game controller is ready. Init opens a
 * size-capped load log, records session and new-day statistics, sets loader shader defaults and
 * registers this object as the bundle update service's callback. The setup, check-for-update and
 * download callbacks fold stage progress into a 0 to 100 loading figure and raise error alerts.
 * OnEnterGame then runs StartLoadDB, which builds the user data service and database manager,
 * upgrades and patches user.db through short-lived SQLite connections, reads remote config and may
 * offer a cloud restore. Its continuation reconnects the database and then either waits for
 * recovery downloads or calls InitGameController.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using System.Timers;
using System.Diagnostics.SymbolStore;
using UnityEngine.UI;
using EvdaFen.Data;
using SellaZo.Models.DB;
using SellaZo.Services;
using Random = UnityEngine.Random;

/// <summary>
/// Instance state is shared by the asynchronous bundle callbacks, database events and main-thread
/// coroutines below. Fields such as _bus, TempUserStatLogger and the progress values are read by
/// code that runs at other times than the code that sets them.
/// </summary>
public class StartViewModel : BaseViewModel, IOmgBundleUpdateServiceCallback
{
    /// <summary>
    /// Holds the last stage name written through LoadState; it reads "Uninit" until the first stage
    /// assignment.
    /// </summary>
    private string _loadState = "Uninit";
    /// <summary>
    /// Budget for cloud restore downloads. Each completed download in TryRestoreFromCloud takes
    /// one, and once it reaches zero further calls return at once, so three calls made one after
    /// another start at most three restores.
    /// </summary>
    private int retryCount = 3;
    /// <summary>
    /// Measures the time from OnEnterGame to the end of InitGameController; the total is sent as
    /// the GameStartTime event.
    /// </summary>
    private System.Diagnostics.Stopwatch swstart = new System.Diagnostics.Stopwatch();
    /// <summary>
    /// Set just before InitGameController runs; ProgressChecker checks it every half second and
    /// stops once it turns true.
    /// </summary>
    public bool Breakout;

    private string _LabelText;

    /// <summary>
    /// The setter is private and raises a property change through an expression, so bound views
    /// refresh whenever this class assigns a new label.
    /// </summary>
    public string LabelText
    {
        get { return _LabelText; }
        private set
        {
            _LabelText = value;
            RaisePropertyChanged(() => LabelText);
        }
    }

    private ICommand _PostInitCommand;

    public ICommand PostInitCommand
    {
        // The command is created on first read and cached, so every binding receives the same
        // instance, which wraps PostInit.
        get { return _PostInitCommand ?? (_PostInitCommand = new MvxCommand(PostInit)); }
    }

    #region Logger
    /// <summary>
    /// fs doubles as the once-only guard for InitFileLogger, while sw is the writer that LogState
    /// and CloseLogger test for null to know whether the log is open.
    /// </summary>
    private System.IO.FileStream fs;
    private System.IO.StreamWriter sw;

    /// <summary>
    /// Opens Loading.dbg in the secure document folder for appending and stamps a start line. It
    /// acts only while fs is null, so repeated calls on one instance leave the first stream in
    /// place.
    /// </summary>
    public void InitFileLogger()
    {
        if (fs == null)
        {
            try
            {
                string target_file = string.Empty;

                target_file = EvdaFen.IO.StoragePath.Instance.GetSecureDocumentPath();
                target_file += "/Loading.dbg";
                if (File.Exists(target_file))
                {
                    var fi = new FileInfo(target_file);
                    // Files over 32 KB (32768 bytes) are deleted before reopening, so the log
                    // starts over instead of growing. A 40000-byte file is removed, while a
                    // 30000-byte file is appended to.
                    const int fileMaxSize = 1024 * 32; //32kb
                    if (fi.Length > fileMaxSize)
                    {
                        File.Delete(target_file);
                    }
                }
                // FileMode.Append creates the file when it is missing and positions writes at its
                // end. FileShare.Read lets other readers open the file while this stream holds it.
                fs = File.Open(target_file, FileMode.Append, FileAccess.Write, FileShare.Read);
                if (fs != null)
                {
                    sw = new System.IO.StreamWriter(fs);
                    // The start marker is flushed right away so it is on disk even if the process
                    // ends before the next write.
                    sw.WriteLine("Date Start:" + System.DateTime.Now);
                    sw.Flush();
                }
            }
            catch (Exception e)
            {
                // A failure is only reported to the Unity console. sw is cleared so LogState does
                // nothing, and if File.Open itself threw, fs is still null and a later call tries
                // again.
                UnityEngine.Debug.Log("Something happened:" + e.Message);
                sw = null;
            }
        }
    }

    /// <summary>
    /// Flushes and closes the writer and the file, then clears sw so LogState stops writing. fs is
    /// left set, so InitFileLogger on the same instance will not reopen the log afterwards.
    /// </summary>
    public void CloseLogger()
    {
        if (sw != null)
        {
            sw.Flush();
            sw.Close();
            if (fs != null)
            {
                fs.Close();
            }
            sw = null;
        }
    }

    /// <summary>
    /// Writes one "message:" line and flushes at once, so the log shows the last stage reached even
    /// if the process dies. Null or empty messages and a closed logger write nothing, and write
    /// errors are swallowed so logging cannot interrupt loading.
    /// </summary>
    public void LogState(string message)
    {
        try
        {
            if (sw != null)
            {
                if (!string.IsNullOrEmpty(message))
                {
                    sw.WriteLine("message:" + message);
                    sw.Flush();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private bool _isRecoveryMode;

    /// <summary>
    /// Every assignment is appended to the load log, even when the value is unchanged; BundleState
    /// and FinishBundleUpdate route their stage names through here.
    /// </summary>
    public string LoadState
    {
        get { return _loadState; }
        set
        {
            _loadState = value;
            LogState(_loadState);
        }
    }

    /// <summary>
    /// Created in Init before any database exists. StartLoadDB hands this same object to the new
    /// UserDataService, so the session, loading and download timers started here carry over.
    /// </summary>
    public UserStatLogger TempUserStatLogger;
    /// <summary>
    /// True when Init found a different day string than the stored last play date. GetConfig and
    /// the OnEnterGame continuation read it for once-a-day work.
    /// </summary>
    public bool IsNewDay;

    /// <summary>
    /// In-memory copy of the RecoveryMode preference. The setter only logs and does not persist, so
    /// each caller also sets and saves the preference where the flag must survive a restart.
    /// </summary>
    private bool IsRecoveryMode
    {
        get { return _isRecoveryMode; }
        set
        {
            _isRecoveryMode = value;
            UnityEngine.Debug.LogFormat("<color=red>recovery value:{0}</color>", value);
        }
    }

    #endregion
    
    /// <summary>
    /// Last startup step, run through PostInitCommand. It presents the character and furniture list
    /// view models, calls Clear, shows the main menu, logs game entry and closes the load log, so
    /// nothing after the menu is written to it.
    /// </summary>
    private void PostInit()
    {
        ShowViewModel<CharacterListViewModel>();
        ShowViewModel<FurnitureListViewModel>();

        Clear();
        ShowViewModel<MainMenuViewModel>();
        Mvx.Resolve<StatisticsService>().LogEnterGame();
        CloseLogger();
    }

    /// <summary>
    /// Saved static data-access connection and unit of work while a temporary connection is
    /// installed. There is one slot each, so SaveDAOStatics must be followed by RestoreDAOStatics
    /// before it is called again, or the first saved pair is lost.
    /// </summary>
    private static SQLite.ISQLiteConnection OldDAOConn;
    private static EvdaFen.Data.IUnitOfWork OldUOW;

    /// <summary>
    /// Entry point of loading. It must run before any bundle callback: StartBundleUpdate at its end
    /// registers this object with the update service, and TempUserStatLogger, which the download
    /// callbacks use, is created here.
    /// </summary>
    public void Init()
    {
        InitFileLogger();

        TempUserStatLogger = new UserStatLogger();

        // The session count goes up on every launch, before the new-day test.
        TempUserStatLogger.SessionNumber++;
        var timestamp = UnbiasedTime.Instance.Now(true);
        var currentDate = timestamp.ToString("M_d_yyyy");
        // Days are compared as a month_day_year string from the unbiased clock, so any change in
        // that string counts as a new day. The first session of a day raises DaysPlayed, resets
        // both contest-shown flags and sets IsNewDay.
        if (TempUserStatLogger.LastPlayDate != currentDate)
        {
            TempUserStatLogger.DaysPlayed++;
            TempUserStatLogger.LastPlayDate = currentDate;
            Mvx.Resolve<StatisticsService>().LogNewDayFirstSession();
            ContestService.BoutiqueContestShownToday = false;
            ContestService.FashionContestShownToday = false;
            IsNewDay = true;
        }
        // Session and loading timers start here. The download timer starts later, on the first
        // OnInitialDownloadProcess call.
        TempUserStatLogger.SessionTime.Start();
        TempUserStatLogger.LoadingTime.Start();
        Mvx.Resolve<StatisticsService>().LogLoadingStart();
        // The analytics user id is cleared, the Loading screen and a Loading Start event are
        // logged and the load timer starts, all before any bundle work.
        OmgGoogleAnalyticsService.Instance.SetUserID(string.Empty);
        OmgGoogleAnalyticsService.Instance.LogScreen("Loading");
        OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Loading Start", null, 1);
        OmgGoogleAnalyticsService.Instance.StartLoadTimer();

        //Setup File Request Manager
        EvdaFen.IO.FileRequestManager.Instantiate(EvdaFen.IO.StoragePath.Instantiate(EvdaFen.ApplicationDetails.CurrentDetails), EvdaFen.IO.PlatformFileUtilities.Instantiate());

        // SHADERS: Set default shaders.
        if (EvdaFen.BuildPlatform.GetCurrentPlatform() == EvdaFen.BuildPlatform.Platform.ggl)
        {
            // Character shader names are chosen per platform: the ggl build uses the Masked
            // variants for eyelashes, hair, default and eyes, while limbs, skin and face use
            // Diffuse on both branches.
            EvdaFen.Solvavo.SolvavoLoader.DefaultEyeLashShader = "Transparent/Cutout/Diffuse TwoSided Masked B";
            EvdaFen.Solvavo.SolvavoLoader.DefaultHairShader = "Transparent/Cutout/Diffuse TwoSided Masked";
            EvdaFen.Solvavo.SolvavoLoader.DefaultShader = "Transparent/Cutout/Diffuse TwoSided Masked B";
            EvdaFen.Solvavo.SolvavoLoader.DefaultEyeShader = "Elvoria/Surface/Eye Masked";
            EvdaFen.Solvavo.SolvavoLoader.DefaultLowerLimbsShader = "Diffuse";
            EvdaFen.Solvavo.SolvavoLoader.DefaultSkinShader = "Diffuse";
            EvdaFen.Solvavo.SolvavoLoader.DefaultUpperLimbsShader = "Diffuse";
            EvdaFen.Solvavo.SolvavoLoader.DefaultFaceShader = "Diffuse";
        }
        else
        {
            EvdaFen.Solvavo.SolvavoLoader.DefaultEyeLashShader = "Transparent/Cutout/Diffuse TwoSided B";
            EvdaFen.Solvavo.SolvavoLoader.DefaultHairShader = "Transparent/Cutout/Diffuse TwoSided";
            EvdaFen.Solvavo.SolvavoLoader.DefaultShader = "Transparent/Cutout/Diffuse TwoSided B";
            EvdaFen.Solvavo.SolvavoLoader.DefaultEyeShader = "Elvoria/Surface/Eye";
            EvdaFen.Solvavo.SolvavoLoader.DefaultLowerLimbsShader = "Diffuse";
            EvdaFen.Solvavo.SolvavoLoader.DefaultSkinShader = "Diffuse";
            EvdaFen.Solvavo.SolvavoLoader.DefaultUpperLimbsShader = "Diffuse";
            EvdaFen.Solvavo.SolvavoLoader.DefaultFaceShader = "Diffuse";
        }
        // Prewarming runs after either branch has assigned all the defaults.
        EvdaFen.Solvavo.SolvavoLoader.PrewarmShaders();

        // The shared thread pool is started before the bundle update service is set up at the end
        // of Init.
        EvdaFen.Threading.ThreadService.SmartThreadPool.Start();
        try
        {
            // An app update on an existing install (version changed and not newly installed)
            // persists RecoveryMode, so the OnEnterGame continuation later takes the recovery
            // download path. Preference errors are ignored, and loading then goes on without
            // recovery.
            if (EvdaFen.IO.Preferences.Instance.ApplicationPreferences.IsAppVersionChanged &&
                !EvdaFen.IO.Preferences.Instance.ApplicationPreferences.IsNewlyInstalled)
            {
                EvdaFen.IO.Preferences.Instance.SetBool("RecoveryMode", true);
                EvdaFen.IO.Preferences.Instance.Save();
                IsRecoveryMode = true;
            }
        }
        catch (Exception)
        {
        }
        // Last step of Init. From here the flow goes on only through the
        // IOmgBundleUpdateServiceCallback methods that this object implements.
        StartBundleUpdate();
    }

    /// <summary>
    /// Finishes startup once the database is connected and, in recovery mode, once bundles have
    /// downloaded. It is reached from the OnEnterGame continuation or from WaitForPackingList's
    /// callback. It wires pause and resume handling, initialises the game controller, settles
    /// offline time, starts contest loading, then stops the enter-game timeout and reports the
    /// measured start time.
    /// </summary>
    private void InitGameController()
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();
        // Counting UserUnlockItem rows is timed on its own. More than 5000 rows (5001 or more)
        // raises a UserUnlock statistics event with the count; 5000 or fewer logs nothing.
        var uil = this.UserDataService.Connection.Table<UserUnlockItem>();
        var uil_count = uil.Count();

        sw.Stop();
        UnityEngine.Debug.Log("Check time:" + sw.ElapsedMilliseconds);

        if (uil_count > 5000)
        {
            var data = new System.Collections.Generic.Dictionary<string, object>()
            {
                {"ItemsCount", uil_count}
            };
            StatisticsService.LogEvent("UserUnlock", data);
        }
        // The same stopwatch is reset to time the rest of the initialisation.
        sw.Reset();
        sw.Start();

        this.BundleState = "Starting";

        // Pause and resume messages disconnect and reconnect the registered database manager
        // through PauseGame and ResumeGame.
        Subscribe<PauseGameMessage>(PauseGame);
        Subscribe<ResumeGameMessage>(ResumeGame);

        GameController.Instance.Init(UserDataService);
        // CheckBoostTimer runs before the offline-time calculation and reads UserData.GameTime as
        // stored, so its booster caps use the game time from the database.
        CheckBoostTimer();

        // On later launches the offline span runs from SignOutTime to the unbiased clock's current
        // time, converted to UTC.
        if (UserDataService.UserData.IsFirstLaunch)
        {
            //Ignore offline time if it is first launch
            UserDataService.SaveGameTime();
            // Passing SignOutTime as both the start and the end of the span makes the offline
            // interval zero.
            EvdaFen.GameTime.Calculate(UserDataService.UserData.GameTime, UserDataService.UserData.SignOutTime, UserDataService.UserData.SignOutTime);
        }
        else
        {
            // Calculate offline time
            EvdaFen.GameTime.Calculate(UserDataService.UserData.GameTime, UserDataService.UserData.SignOutTime, UnbiasedTime.Instance.Now(true).ToUniversalTime());
        }
        // GameTick receives the game time that Calculate produced in either branch, so it has to
        // stay after both.
        UserDataService.GameTick(EvdaFen.GameTime.CurrentGameTime);

        // Log timeAfkLength by event;
        EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
        { StatisticsService.LogOfflineTime(); });

        // Contest data loads only when challenges are not in maintenance. PreloadContestAndCheck
        // is queued on the main thread only after InitUpdate reports success, so on failure this
        // path does not mark the contest service ready.
        if (GameController.Instance.IsChallengeMaintain == false)
        {
            GameController.Instance.ContestService.InitUpdate((success, errorCode) =>
            {
                if (success)
                {
                    EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(PreloadContestAndCheck());
                }
            });
        }
        // The stat logger records the bundle level that the bundle service reports at this point.
        UserDataService.UserStatLogger.CurrentBundleLevel = GameController.Instance.OmgBundleUpdateService.CurrentBundleLevel();
        sw.Stop();
        UnityEngine.Debug.Log("Init Game controller time:" + sw.ElapsedMilliseconds);

        // Stopping aTimer keeps EnterGameTimeout from firing when initialisation ends within its
        // two-minute window. swstart then holds the time since OnEnterGame; errors while logging
        // GameStartTime are swallowed.
        aTimer.Stop();
        swstart.Stop();
        try
        {
            var data = new System.Collections.Generic.Dictionary<string, object>()
            {
                {"GameStartTime", swstart.ElapsedMilliseconds}
            };
            StatisticsService.LogEvent("GameStartTime", data);

        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Runs as a main-thread coroutine but has no yield before its end, so the whole body runs in
    /// one step. It requests either a finished-contest winner popup or the user's own result popup,
    /// then marks the contest service ready and caches how many contests can be entered. The
    /// preloads finish later in their own callbacks.
    /// </summary>
    private IEnumerator PreloadContestAndCheck()
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();
        // When no contest can be joined, winner data is preloaded; otherwise the user's
        // uncollected result is.
        if (!GameController.Instance.ContestService.CanJoinContest) 
        {
            this.PreloadContestWinner();
        }
        else
        {
            PreloadContestResult();
        }
        
        // t1, t2 and t3 are cumulative milliseconds since the start and are logged together on one
        // line.
        var t1 = sw.ElapsedMilliseconds;
        GameController.Instance.ContestService.IsContestServiceReady = true;
        UserDataService.UserData.UserContestCount = GameController.Instance.ContestService.GetCanEnterCount();

        var t2 = sw.ElapsedMilliseconds;
        GameController.Instance.ContestRequirementService.ResumeActiveBoutiqueContest();
        var t3 = sw.ElapsedMilliseconds;
        UnityEngine.Debug.Log("Preload Contest time:" + t1 + ":" + t2 + ":" + t3);
        yield break;
    }

    // If you have multiple backups then it's best to always go to the latest backup
    public void TryRestoreFromCloud(Action ContinueLoadCallback = null)
    {
        // Downloads the latest cloud backup, copies its files into the secure document folder,
        // sets RecoveryMode and then reruns StartLoadDB with the same continuation. Once
        // retryCount is used up, calls return immediately, which limits how often a restore can
        // loop back into loading.
        if (retryCount <= 0)
        {
            UnityEngine.Debug.LogError("Truly I feel for you!!!!!!");
            return;
        }
        EvdaFen.UserService.StandardCloudBackupManager.GetLatestBackup
            ((path) =>
            {
                UnityEngine.Debug.LogError("downloaded:" + path);
                // The retry budget is spent when a download arrives, not when it is requested.
                retryCount--;
                // The download callback only queues the copy and the reload; both run on the main
                // thread.
                EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    // path is treated as a directory. Each file in it is copied by name into the
                    // secure document folder, overwriting any file of the same name there.
                    var files = System.IO.Directory.GetFiles(path);
                    UnityEngine.Debug.Log("Numfile downloaded for backup:" + files.Length);
                    foreach (var file in files)
                    {
                        var filename = System.IO.Path.GetFileName(file);
                        UnityEngine.Debug.Log("Doing downloaded file:" + filename);
                        try
                        {
                            string db_key_file = EvdaFen.IO.StoragePath.Instance.GetSecureDocumentPath(filename);
                            System.IO.File.Copy(file, db_key_file, true);
                            // Preferences are instantiated again and RecoveryMode is saved after
                            // each successful copy, so the flag is on disk before the reload
                            // starts.
                            EvdaFen.IO.Preferences.Instantiate(EvdaFen.IO.StoragePath.Instance,
                                    EvdaFen.ApplicationDetails.CurrentDetails);
                            EvdaFen.IO.Preferences.Instance.SetBool("RecoveryMode", true);
                            EvdaFen.IO.Preferences.Instance.Save();
                            IsRecoveryMode = true;
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogError("File copy failed:" + e.Message);
                        }

                        // Do the database backup
                        if (filename.EndsWith(".db"))
                        {
                            // .db files get a second overwriting copy to the same secure path. A
                            // failure there is logged, and the loop goes on to the next file.
                            UnityEngine.Debug.Log("Copying:" + filename);
                            string source_file = EvdaFen.IO.StoragePath.Instance.GetSecureDocumentPath(filename);
                            try
                            {
                                System.IO.File.Copy(file, source_file, true);
                            }
                            catch (Exception e)
                            {
                                UnityEngine.Debug.LogError("File copy failed:" + e.Message);
                            }
                            // For user.db, a manager over user.db with app.db as an attachment is
                            // prepared. Its Connected handler upgrades the schema to the current
                            // application version and disconnects again.
                            if (filename.Equals("user.db"))
                            {
                                try
                                {
                                    var databaseManager = new DatabaseManager();
                                    databaseManager.Name = "user.db";
                                    databaseManager.AttachmentNames = new[] { "app.db" };
                                    databaseManager.Connected += (connection) =>
                                    {
                                        databaseManager.Upgrade(EvdaFen.ApplicationDetails.CurrentDetails.GetApplicationVersion());
                                        databaseManager.Disconnect();
                                    };
                                }
                                catch (Exception e)
                                {
                                    UnityEngine.Debug.LogError("user db connect error " + e.Message);
                                }
                            }
                        }

                    }
                    // After all files are handled, StartLoadDB reruns with the original
                    // continuation. That upgrades the restored database and runs the recovery
                    // check again.
                    UnityEngine.Debug.LogError("Enqueue restart:" + retryCount);
                    StartLoadDB(ContinueLoadCallback);
                });
            });
    }

    /// <summary>
    /// Runs the continuation directly, so ContinueLoadCallback must be non-null here. The one
    /// caller, StartLoadDB, passes a lambda.
    /// </summary>
    private void CheckStreamingAssetsUpdate(Action ContinueLoadCallback = null)
    {
        ContinueLoadCallback.Invoke();
    }

    /// <summary>
    /// Builds this session's user data service and database manager, upgrades user.db, reads remote
    /// config and then hands the continuation to CheckRecovery. It is called from OnEnterGame, from
    /// TryRestoreFromCloud after a restore and from ShowWaitAlert, and each call creates and
    /// registers new instances.
    /// </summary>
    private void StartLoadDB(Action ContinueLoadCallback = null)
    {
        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:StartLoadDB started");

        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:CheckStreamingAssetsUpdate");
        CheckStreamingAssetsUpdate(() =>
        {
            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("CheckStreamingAssets Callback");
            // The new service reuses TempUserStatLogger from Init so the timers started there keep
            // running, and it is registered as the UserDataService singleton.
            UserDataService userDataService = new UserDataService();
            userDataService.UserStatLogger = this.TempUserStatLogger;

            Mvx.RegisterSingleton<UserDataService>(userDataService);

            DatabaseManager databaseManager = new DatabaseManager();
            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Check USerDB");
            databaseManager.CheckUserDB();
            // The manager opens user.db and lists app.db in AttachmentNames, so both files are
            // used through the one connection the manager hands out.
            databaseManager.Name = "user.db";
            databaseManager.AttachmentNames = new[] { "app.db" };

            try
            {

                // On every connect, the static data-access connection and the user data service
                // switch to the new connection, and a paused main menu is resumed. At most one
                // queued in-app purchase callback is dequeued and run; any others wait for later
                // connects.
                databaseManager.Connected += (connection) =>
                {
                    EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("DBManager Connected");
                    UnityEngine.Debug.Log("Connecting db");
                    EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = connection;

                    userDataService.Connection = connection;

                    if (GameController.Instance != null && GameController.Instance.MainMenuViewModel != null)
                    {
                        GameController.Instance.MainMenuViewModel.IsPaused = false;
                    }

                    if (userDataService.IapQueue.Count > 0)
                    {
                        var callback = userDataService.IapQueue.Dequeue();
                        if (callback != null)
                        {
                            callback();
                        }
                    }
                };

                // Clearing both references on disconnect leaves the DAO helpers and the service
                // without a connection until the next Connected event.
                databaseManager.Disconnected += () =>
                {
                    EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("DBManager Disconnected");
                    UnityEngine.Debug.Log("Disconnecting db");

                    EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = null;

                    userDataService.Connection = null;
                };
                // CheckRecovery resolves this manager from the container, so the registration has
                // to happen before the upgrade block below runs.
                Mvx.RegisterSingleton(databaseManager);
            }
            catch (Exception e)
            {
                var toLog = new Exception("StartupError E1:" + e.Message);
                UnityEngine.Debug.LogException(toLog);
            }

            // Upgrade must finish before GetConfig and social registration. An exception anywhere
            // in this block is logged twice, once wrapped as E2 and once as raised. The manager is
            // then disconnected if connected, and CheckRecovery is not reached, so the
            // continuation does not run.
            try
            {
                //Upgrade database to new version (and also create if it doesn't exist);
                Upgrade(databaseManager);
                EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Register SocialMedia");
                GetConfig();
                Setup.RegisterSocialMediaService(transferPreferences: true);
                EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Database Check Recovery");
                // CheckRecovery decides whether the continuation runs now or only after a cloud
                // restore.
                CheckRecovery(ContinueLoadCallback);
            }
            catch (Exception e)
            {
                var toLog = new Exception("StartupError E2:" + e.Message);
                UnityEngine.Debug.LogException(toLog);
                UnityEngine.Debug.LogException(e);
                try
                {
                    if (databaseManager.IsConnected)
                    {
                        databaseManager.Disconnect();
                    }
                }
                catch
                {
                }
            }
            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:CheckStreamingAssetsUpdate done");
        });
        
    }

    /// <summary>
    /// Decides whether to offer a cloud restore before loading goes on. It disconnects the
    /// registered manager. When the latest cloud backup data has a user_level above the level in
    /// local UserData row 1, it waits for any open alert and then asks the user. Otherwise,
    /// including when there is no cloud data or no level, it queues the continuation on the main
    /// thread.
    /// </summary>
    private void CheckRecovery(Action ContinueLoadCallback = null)
    {
        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup StartCheck Recovery");
        BundleState = "Check Recovery";
        var checkRecoveryMode = true;
        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup RecoveryCheck Disconnecting DBManager");
        DatabaseManager databaseManager = Mvx.Resolve<DatabaseManager>();
        // The manager is disconnected so that the direct SQLite connection below reads user.db
        // alone; the OnEnterGame continuation connects it again.
        databaseManager.Disconnect();
        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup RecoveryCheck Checking cloud");

        if (checkRecoveryMode && EvdaFen.UserService.StandardCloudBackupManager.latestData != null &&
            EvdaFen.UserService.StandardCloudBackupManager.latestData["user_level"] != null)
        {
            // An unparsable cloud level leaves clouduserlevel at 0, which is not above a local
            // level of 0 or more, so no restore is offered. Example: cloud 12 against local 9
            // prompts, while cloud 9 against local 9 continues.
            int clouduserlevel = 0;
                int.TryParse(EvdaFen.UserService.StandardCloudBackupManager.latestData["user_level"].ToString(), out clouduserlevel);

            string user_db_file = EvdaFen.IO.StoragePath.Instance.GetSecureDocumentPath("user.db");

            using (var conn = new SQLite.SQLiteConnection(user_db_file, true))
            {
                var userData = conn.Find<UserData>(1);
                if (userData.UserLevel < clouduserlevel)
                {
                    // The prompt goes through WaitAndShowAlertAction so that it appears only when
                    // no other alert is open. The method returns right after queueing it, which
                    // leaves the continuation to one of the two alert actions.
                    EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(
                        WaitAndShowAlertAction(() =>
                        {
                            // The time shown in the prompt defaults to LastBackupDateTime and is
                            // replaced by the cloud data's upload_time when that field is present.
                            System.Nullable<DateTime> lastTime = EvdaFen.UserService.StandardCloudBackupManager.LastBackupDateTime;
                            if (EvdaFen.UserService.StandardCloudBackupManager.latestData != null && EvdaFen.UserService.StandardCloudBackupManager.latestData["upload_time"] != null)
                            {
                                lastTime = EvdaFen.UserService.StandardCloudBackupManager.StringToDateTime(EvdaFen.UserService.StandardCloudBackupManager.latestData["upload_time"].ToString());
                            }
                            var alert = AlertFactory.CreateCloudBackupConfrimAlert(clouduserlevel, userData.UserLevel, lastTime);
                            // The first action restores: it starts TryRestoreFromCloud, forces a
                            // transfer of player preferences, persists RecoveryMode, stamps the
                            // backup time with the current UTC time and logs the recovery start.
                            // The continuation then runs from TryRestoreFromCloud's reload. The
                            // second action only queues the continuation.
                            ShowAlert(alert, () =>
                            {
                                TryRestoreFromCloud(ContinueLoadCallback);
                                StatisticsService.LogTransferPlayerPreferences("startviewmodel-checkRecoverymode");
                                Setup.TransferPlayerPreferences(force: true);
                                EvdaFen.IO.Preferences.Instance.SetBool("RecoveryMode", true);
                                EvdaFen.IO.Preferences.Instance.Save();
                                IsRecoveryMode = true;
                                EvdaFen.UserService.StandardCloudBackupManager.LastBackupDateTime =
                                    DateTime.Now.ToUniversalTime();
                                OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Recovery Mode Start", "1", 1);
                            },
                        () =>
                        {
                            EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                            {
                                ContinueLoadCallback();
                            });
                        });
                        }));
                        return;
                }
                EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup StartCheck Recovery Done 1");
                // The local level is equal or higher, so loading goes on without a prompt.
                EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    ContinueLoadCallback();
                });
            }
        }
        else
        {
            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup StartCheck Recovery Done 2");
            EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
            {
                ContinueLoadCallback();
            });
            return;
        }
    }

    /// <summary>
    /// Coroutine that waits in half-second steps until no alert is showing, then asks whether to
    /// continue without a backup. The first action queues the continuation on the main thread; the
    /// second reruns StartLoadDB with it, so the whole load sequence repeats.
    /// </summary>
    public IEnumerator ShowWaitAlert(Action ContinueLoadCallback)
    {
        IMvxUserInteraction userInteraction = Mvx.Resolve<IMvxUserInteraction>();

        while (userInteraction.IsAlertExist)
        {
            yield return new EvdaFen.Threading.ContinueAfterSeconds(0.5f);
        }
        var alert = AlertFactory.Create("Database Backup Unavailable",
                    "Continue with game?", showCloseButton: true, actionText: "Okay");
        UnityEngine.Debug.Log("Showing the alert!!!!");
        ShowAlert(alert, () =>
        {
            EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    ContinueLoadCallback();
                });
        },
        () =>
        {
            UnityEngine.Debug.Log("We want to wait!!!!!!");
            EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                StartLoadDB(ContinueLoadCallback);
                });
        });
    }


    /// <summary>
    /// Requests at most one winner popup per call. It walks FinishedContestIdList and skips ids
    /// missing from ContestDictionary, contests already viewed and contest types already shown
    /// today. For the first remaining contest it requests a refresh with the top ten, and the loop
    /// breaks right after that request, whatever its result.
    /// </summary>
    private void PreloadContestWinner()
    {
        UnityEngine.Debug.Log("Preload contest winner");
        var ids = GameController.Instance.ContestService.FinishedContestIdList;
        foreach (var contestId in ids)
        {
            if (GameController.Instance.ContestService.ContestDictionary.ContainsKey(contestId))
            {
                var finishedContest = GameController.Instance.ContestService.ContestDictionary[contestId];
                var showContestResult = true;
                // A boutique or fashion contest is held back when a popup of that type was already
                // shown today; Init resets both flags on the first session of a new day.
                if (finishedContest.IsBoutiqueContest && ContestService.BoutiqueContestShownToday)
                {
                    showContestResult = false;
                }
                if (finishedContest.IsFashionContest && ContestService.FashionContestShownToday)
                {
                    showContestResult = false;
                }
                if (finishedContest.IsViewed == false)
                {
                    if (showContestResult)
                    {
                        GameController.Instance.ContestService.UpdateContestAndTopTen(
                            finishedContest, (success, errorCode) =>
                            {
                                // On success the top-ten list is read on the main thread: directly
                                // when the callback already runs there, otherwise through a queued
                                // action. Both paths build the same popup data.
                                if (success)
                                {
                                    if (EvdaFen.Threading.ThreadService.IsMainThread)
                                    {
                                        var topTenList =
                                            GameController.Instance.ContestService.GetTopTenList(finishedContest);
                                        if (topTenList != null && topTenList.Count > 0)
                                        {
                                            // The first entry of the top-ten list is taken as the
                                            // winner; a null or empty list queues nothing.
                                            var winnerData = topTenList[0];

                                            var resultPopupData = new ContestService.ResultPopupData();
                                            resultPopupData.Contest = finishedContest;
                                            resultPopupData.WinnerData = winnerData;
                                            //UI Thread
                                            EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(
                                                ContestService.LoadImageAsyncEnumerator(winnerData.RecordId,
                                                    winnerData.ImagePath,
                                                    (rid, load_success, rawData)
                                                        =>
                                                    {
                                                        // The popup is added only after the winner image
                                                        // loads, so a failed image load drops this contest's
                                                        // popup.
                                                        if (load_success)
                                                        {
                                                            resultPopupData.WinnerImageRaw = rawData;
                                                            GameController.Instance.ContestService.ContestWinneropupDataQueue
                                                                .Add(resultPopupData);
                                                        }
                                                    }));
                                        }
                                    }
                                    else
                                    {
                                        EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                                        {
                                            var topTenList =
                                                GameController.Instance.ContestService.GetTopTenList(finishedContest);
                                            if (topTenList != null && topTenList.Count > 0)
                                            {
                                                var winnerData = topTenList[0];

                                                var resultPopupData = new ContestService.ResultPopupData();
                                                resultPopupData.Contest = finishedContest;
                                                resultPopupData.WinnerData = winnerData;
                                                //UI Thread
                                                EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(
                                                    ContestService.LoadImageAsyncEnumerator(winnerData.RecordId,
                                                        winnerData.ImagePath,
                                                        (rid, load_success, rawData)
                                                            =>
                                                        {
                                                            if (load_success)
                                                            {
                                                                resultPopupData.WinnerImageRaw = rawData;
                                                                GameController.Instance.ContestService.ContestWinneropupDataQueue
                                                                    .Add(resultPopupData);
                                                            }
                                                        }));
                                            }
                                        });
                                    }
                                }
                            }, false);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Prepares the result popup for the first uncollected contest the user has a record for. After
    /// a successful refresh it computes the score, reward flags and reward item, then loads the
    /// submitted image and the winner image. The popup is queued only when both loads succeed and
    /// the contest background is already downloaded.
    /// </summary>
    private void PreloadContestResult()
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();

        var contestList = GameController.Instance.ContestService.GetUncollectedContestList();
        // Only the first uncollected contest is handled per call; an empty list or a missing user
        // contest does nothing.
        if (contestList.Count > 0)
        {
            var contest = contestList[0];
            var userContest = GameController.Instance.ContestService.GetUserContest(contest.ContestId);
            if (userContest != null)
            {
                GameController.Instance.ContestService.UpdateContestAndTopTen(contest,
                    (success, errorCode) =>
                    {
                        if (success)
                        {
                            // ContestService.GetScore derives the score from the user's ranking,
                            // the total entrant count and the contest's base percent.
                            var score = ContestService.GetScore(userContest.Ranking, userContest.TotalUser,
                                contest.BasePercent);
                            var topTenList =
                                GameController.Instance.ContestService.GetTopTenList(contest);
                            if (topTenList != null && topTenList.Count > 0)
                            {
                                var winnerData = topTenList[0];

                                var resultPopupData = new ContestService.ResultPopupData();
                                resultPopupData.Contest = contest;
                                resultPopupData.UserContest = userContest;
                                resultPopupData.WinnerData = winnerData;
                                resultPopupData.Score = score;
                                // CanShowGoodGreatRewardInResult is asked with 0 for the gem flag,
                                // 2 for the coin flag and 1 for the item flag.
                                resultPopupData.IsGemRewarded =
                                    GameController.Instance.ContestService
                                        .CanShowGoodGreatRewardInResult(contest, 0);
                                resultPopupData.IsCoinRewarded =
                                    GameController.Instance.ContestService
                                        .CanShowGoodGreatRewardInResult(contest, 2);
                                resultPopupData.IsItemRewarded =
                                    GameController.Instance.ContestService
                                        .CanShowGoodGreatRewardInResult(contest, 1);
                                // The reward item is looked up by the contest's RewardGreatValue.
                                var item = UserDataService.GetItem(contest.RewardGreatValue);
                                resultPopupData.RewardItem = item;
                                // loadedCount is shared by both image callbacks, and whichever
                                // success arrives second sees 2 and queues the popup. Example: the
                                // user image loads (1), then the winner image loads (2), and with
                                // the background downloaded the popup is added. If either load
                                // fails, the count stays below 2 and nothing is queued.
                                int loadedCount = 0;
                                //UI Thread
                                EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(
                                    ContestService.LoadImageAsyncEnumerator(userContest.ServerRecordId,
                                        userContest.SubmittedPath,
                                        (rid, load_success, rawData) =>
                                        {
                                            if (load_success)
                                            {
                                                loadedCount++;
                                                resultPopupData.UserSubmittedImageRaw = rawData;
                                                if (loadedCount == 2 &&
                                                    GameController.Instance.OmgBundleUpdateService
                                                        .IsContestBgDownloaded(
                                                            contest))
                                                {
                                                    GameController.Instance.ContestService
                                                        .ContestResultPopupDataQueue.Add(
                                                            resultPopupData);
                                                }
                                            }
                                        }));
                                //UI Thread
                                EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(
                                    ContestService.LoadImageAsyncEnumerator(winnerData.RecordId,
                                        winnerData.ImagePath,
                                        (rid, load_success, rawData) =>
                                        {
                                            if (load_success)
                                            {
                                                loadedCount++;
                                                resultPopupData.WinnerImageRaw = rawData;
                                                if (loadedCount == 2 &&
                                                    GameController.Instance.OmgBundleUpdateService
                                                        .IsContestBgDownloaded(
                                                            contest))
                                                {
                                                    GameController.Instance.ContestService
                                                        .ContestResultPopupDataQueue.Add(
                                                            resultPopupData);
                                                }
                                            }
                                        }));
                            }
                        }
                    }, false);
            }
        }
        sw.Stop();
    }

    /// <summary>
    /// Points the static data-access connection at conn and clears the static unit of work, keeping
    /// the previous values in OldDAOConn and OldUOW. DAO helpers such as Save on records then write
    /// through conn, which Upgrade's patch steps rely on. Every call needs a matching
    /// RestoreDAOStatics.
    /// </summary>
    private static void SaveDAOStatics(SQLite.SQLiteConnection conn)
    {
#pragma warning disable 612, 618
        OldDAOConn = EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection;

        EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = conn;
        OldUOW = EvdaFen.Data.IDataAccessObjectExtensionMethods.UnitOfWork;

        EvdaFen.Data.IDataAccessObjectExtensionMethods.UnitOfWork = null;

#pragma warning restore 612, 618
    }

    /// <summary>
    /// Puts back the saved connection and unit of work and then empties the slots, so a second
    /// restore without a new save installs nulls.
    /// </summary>
    private static void RestoreDAOStatics()
    {
#pragma warning disable 612, 618
        EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = OldDAOConn;
        OldDAOConn = null;
        EvdaFen.Data.IDataAccessObjectExtensionMethods.UnitOfWork = OldUOW;
        OldUOW = null;
#pragma warning restore 612, 618
    }

    /// <summary>
    /// Prepares both databases before the manager connects. It stages app.db, discards an unplayed
    /// user.db, creates user.db if missing, adds any missing tables and then applies a series of
    /// data corrections, most guarded by a preference key. Each step opens its own SQLite
    /// connection on user.db and swaps the static DAO connection around it. It ends by reconnecting
    /// the manager and transferring player preferences over the manager's connection.
    /// </summary>
    private static void Upgrade(DatabaseManager databaseManager)
    {
        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database started");
        // The manager is disconnected first so that nothing holds user.db while files are
        // replaced, deleted or opened directly.
        databaseManager.Disconnect();
        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:DBManager Disconnected");

        // app_source is the app.db target in the streaming assets path; app_source_update is a
        // pending copy in the temporary path.
        string app_source = EvdaFen.IO.StoragePath.Instance.GetStreamingAssetsPath("app.db");
        var app_source_update = EvdaFen.IO.StoragePath.Instance.GetTemporaryPath("app.db");
        // A pending app.db in the temporary path wins over the packaged one. File.Copy is called
        // with overwrite, so it replaces any copy already in the target path.
        if (System.IO.File.Exists(app_source_update))
        {
            sw.Reset();
            sw.Start();
            System.IO.File.Copy(app_source_update, app_source, true);
            UnityEngine.Debug.Log(string.Format("copy test app db={0}s", sw.Elapsed.TotalSeconds));
        }
        else
        {
            // Copy from apk to /app.db if app.db does not exist in safe path yet.
            var apk_app_db = EvdaFen.IO.StoragePath.Instance.GetApplicationStreamingAssetsPath("app.db");
            sw.Reset();
            sw.Start();
            // The packaged app.db is copied only when it exists and no copy is at the target yet,
            // so an existing target is kept.
            if (System.IO.File.Exists(apk_app_db) && !System.IO.File.Exists(app_source))
            {
                EvdaFen.IO.PlatformFileUtilities.Instance.CopyFile("app.db", app_source, 1);
                UnityEngine.Debug.Log(string.Format("copy app db={0}s", sw.Elapsed.TotalSeconds));
            }
        }

        string db_source = EvdaFen.IO.StoragePath.Instance.GetSecureDocumentPath("user.db");
        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:SuperHack");
        // For these three application versions only, worn items 737 and 743 are removed from the
        // user's character with CharacterId 20. A preference key marks the step done, and it is
        // set even when no character or item matched, as long as user.db existed.
        if (EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion == "2.34.0" ||
            EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion == "4.34.0" ||
            EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion == "3.33.4")
        {
            if (!EvdaFen.IO.Preferences.Instance.HasKey("jenny_conflict") && File.Exists(db_source))
            {
                using (SQLite.SQLiteConnection SourceDbConn = new SQLite.SQLiteConnection(db_source, true))
                {
                    {
                        SaveDAOStatics(SourceDbConn);
                        var jenny = SourceDbConn.Table<UserCharacter>().Where(x => x.CharacterId == 20).FirstOrDefault();
                        if (jenny != null)
                        {
                            IEnumerable<UserCharacterWornItem> v2 = SourceDbConn.Table<UserCharacterWornItem>();
                            var v3 = v2.Where(x => x.UserCharacterId == jenny.UserCharacterId && (x.ItemId == 737 || x.ItemId == 743));
                            if (v3 != null && v3.Count() > 0)
                            {
                                foreach (var item in v3)
                                {
                                    SourceDbConn.Delete(item);
                                }
                            }
                        }
                        SourceDbConn.Close();
                        RestoreDAOStatics();
                    }
                }
                EvdaFen.IO.Preferences.Instance.SetInt("jenny_conflict", 1);
                EvdaFen.IO.Preferences.Instance.Save();
            }
        }

        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Rebuild UserDB");
        // A user.db whose UserData row 1 is missing, or still flagged as first launch, is deleted
        // so that a fresh one is created below; an existing player's file is kept.
        if (System.IO.File.Exists(db_source))
        {
            sw.Reset();
            sw.Start();
            UserData userData;
            using (var conn = new SQLite.SQLiteConnection(db_source, true))
            {
                userData = conn.Find<UserData>(1);
                conn.Close();
            }
            if (userData == null || userData.IsFirstLaunch)
            {
                System.IO.File.Delete(db_source);

                UnityEngine.Debug.LogError(string.Format("was first launch, delete user db={0}s", sw.Elapsed.TotalSeconds));
            }
            else
            {
                UnityEngine.Debug.LogError(string.Format("check user db={0}s", sw.Elapsed.TotalSeconds));
            }
        }

        // Creates user.db when it never existed or was just deleted.
        if (!System.IO.File.Exists(db_source))
        {
            sw.Reset();
            sw.Start();

            databaseManager.CreateUserDb(db_source);

            UnityEngine.Debug.Log(string.Format("create user db={0}s", sw.Elapsed.TotalSeconds));
        }

        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Reconnecting DBManager");
        // CreateTable is called for every user table, so tables missing from older files are added
        // before any later step reads them.
        using (var SourceDbConn = new SQLite.SQLiteConnection(db_source, true))
        {
            SaveDAOStatics(SourceDbConn);
            SourceDbConn.CreateTable<UserCharacter>();
            SourceDbConn.CreateTable<UserCharacterWornItem>();
            SourceDbConn.CreateTable<UserData>();
            SourceDbConn.CreateTable<UserFurniture>();
            SourceDbConn.CreateTable<UserFurnitureInventory>();
            SourceDbConn.CreateTable<UserSlot>();
            SourceDbConn.CreateTable<UserProduct>();
            SourceDbConn.CreateTable<UserQuest>();
            SourceDbConn.CreateTable<UserTask>();
            SourceDbConn.CreateTable<UserBoutique>();
            SourceDbConn.CreateTable<UserWallpaperInventory>();
            SourceDbConn.CreateTable<UserFloorTileInventory>();
            SourceDbConn.CreateTable<UserUnlockItem>();
            SourceDbConn.CreateTable<UserUnlockCharacter>();
            SourceDbConn.CreateTable<UserContest>();
            SourceDbConn.CreateTable<UserMannequinWornItem>();
            SourceDbConn.CreateTable<UserCharacterEquipped>();
            SourceDbConn.CreateTable<UserSpecialDeal>();
            SourceDbConn.CreateTable<UserConfig>();
            SourceDbConn.CreateTable<UserVIPRewardItem>();
            SourceDbConn.CreateTable<UserMysteryBox>();
            SourceDbConn.CreateTable<UserMysterySet>();
            RestoreDAOStatics();
        }

        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:check contest reward replace");
        {
            // Reward replacement entries; the selection below uses each entry's preference key,
            // FixCount and ForceFixAgain.
            List<ContestFix> fixes = new List<ContestFix>();
            fixes.Add(new ContestFix(21313, 5265, 10977));
            fixes.Add(new ContestFix(21328, 5249, 11559));
            fixes.Add(new ContestFix(21331, 5286, 11560));
            fixes.Add(new ContestFix(21672, 10976, 5547));

            fixes.Add(new ContestFix(21485, 11625, 9492, 2));
            fixes.Add(new ContestFix(21486, 11625, 9338, 2));
            fixes.Add(new ContestFix(21513, 11625, 9451, 2));
            fixes.Add(new ContestFix(21514, 11625, 9193, 2));
            fixes.Add(new ContestFix(21515, 11625, 9556, 2));
            fixes.Add(new ContestFix(21516, 11625, 9353, 2));
            fixes.Add(new ContestFix(21517, 11625, 9507, 2));
            fixes.Add(new ContestFix(21519, 11625, 9540, 2));
            fixes.Add(new ContestFix(21520, 11625, 9458, 2));
            fixes.Add(new ContestFix(21521, 11625, 9746, 2));

            fixes.Add(new ContestFix(21432, 11625, 13401, 2));


            fixes.Add(new ContestFix(21958, 9434, 13190));
            fixes.Add(new ContestFix(22270, 9434, 13190));
            fixes.Add(new ContestFix(22056, 11779, 13195));
            fixes.Add(new ContestFix(21467, 9756, 13212));
            fixes.Add(new ContestFix(21523, 4382, 13239));
            fixes.Add(new ContestFix(22012, 9626, 13186));
            fixes.Add(new ContestFix(22010, 9318, 13183));
            fixes.Add(new ContestFix(21471, 10089, 13220));
            fixes.Add(new ContestFix(22015, 9653, 13180));
            fixes.Add(new ContestFix(22013, 9632, 13211));
            fixes.Add(new ContestFix(22021, 9677, 13245));



            // An entry is applied when its fix_contest_ key is missing, or when it is marked
            // ForceFixAgain and its stored count is below FixCount. Example: a stored 1 with
            // FixCount 2 applies it again, while a stored 2 skips it.
            List<ContestFix> needToFixes = new List<ContestFix>();
            {
                // has_replaced_list stops one new reward item from being inserted twice in a pass
                // when several entries share it.
                List<int> has_replaced_list = new List<int>();
                if (System.IO.File.Exists(db_source))
                {

                    foreach (var fix in fixes)
                    {
                        string key = "fix_contest_" + fix.ContestId;
                        if (!EvdaFen.IO.Preferences.Instance.HasKey(key))
                        {
                            needToFixes.Add(fix);
                        }
										else if( fix.ForceFixAgain )
										{
											int pf = EvdaFen.IO.Preferences.Instance.GetInt( key );
											if( fix.FixCount > pf )
											{
												needToFixes.Add( fix );
											}
										}
                    }
                    using (SQLite.SQLiteConnection SourceDbConn = new SQLite.SQLiteConnection(db_source, true))
                    {
                        SaveDAOStatics(SourceDbConn);
                        // app.db is opened on its own connection to read Contest rows. All
                        // contests and all of the user's unlock items are loaded into memory once,
                        // before the loop.
                        var conn_game = new SQLite.SQLiteConnection(app_source, true);

                        var contest_list = conn_game.Table<Contest>().ToList();
                        var user_reward_items = SourceDbConn.Table<UserUnlockItem>().ToList();
                        foreach (var contest_fix in needToFixes)
                        {
                            string key = "fix_contest_" + contest_fix.ContestId;
                            // Nothing changes unless the user has a UserContest row for the
                            // contest and the contest exists in app.db.
                            var user_contest = SourceDbConn.Table<UserContest>().Where(x => x.ContestId == contest_fix.ContestId).FirstOrDefault();
                            if (user_contest != null && !has_replaced_list.Contains(contest_fix.NewRewardItemId))
                            {
                                var contest = contest_list.Where(x => x.ContestId == contest_fix.ContestId).FirstOrDefault();
                                if (contest != null)
                                {
                                    var score = SellaZo.Services.ContestService.GetScore(user_contest.Ranking, user_contest.TotalUser, contest.BasePercent);

                                    // Only great results qualify: the computed score must reach
                                    // GreatResultPercent. The old reward unlock is then deleted if
                                    // present, and the new one is inserted when the old unlock
                                    // existed or the contest is marked Rewarded; otherwise nothing
                                    // is inserted.
                                    if (score >= contest.GreatResultPercent)
                                    {
                                        var reward_unlock = user_reward_items.Where(x => x.UnlockId == contest_fix.OldRewardItemId && x.UnlockType == "item").FirstOrDefault();
                                        if (reward_unlock != null || user_contest.Rewarded == 1)
                                        {
                                            if (reward_unlock != null)
                                            {
                                                SourceDbConn.Delete(reward_unlock);
                                            }
                                            reward_unlock = new UserUnlockItem();
                                            reward_unlock.UnlockType = "item";
                                            reward_unlock.UnlockId = contest_fix.NewRewardItemId;
                                            SourceDbConn.Insert(reward_unlock);
                                            has_replaced_list.Add(contest_fix.NewRewardItemId);
                                        }
                                    }

                                }
                            }

                            // The key is stored even when nothing was replaced. Every entry in
                            // needToFixes is therefore marked as applied after this pass.
                            EvdaFen.IO.Preferences.Instance.SetInt(key, contest_fix.FixCount );
                        }
                        // Preferences are saved once, after the loop.
                        EvdaFen.IO.Preferences.Instance.Save();
                        conn_game.Close();

                        SourceDbConn.Close();
                        RestoreDAOStatics();
                    }
                }
            }
            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:check user vip point");
            {
                if (System.IO.File.Exists(db_source))
                {
                    using (SQLite.SQLiteConnection SourceDbConn = new SQLite.SQLiteConnection(db_source, true))
                    {
                        SaveDAOStatics(SourceDbConn);

                        // This correction runs once per install, guarded by the key, and reads the
                        // first UserData row.
                        string key = "fix_vip_level_v63";
                        if (!EvdaFen.IO.Preferences.Instance.HasKey(key))
                        {
                            var v = SourceDbConn.Table<UserData>().FirstOrDefault();
                            if( v != null )
                            {
																// reward bug fix
																if( v.UserVIP_Pt >= 1000 && v.UserVIP_Pt <= 1500  )
																{
																		// Points from 1000 to 1500 inclusive are raised to
																		// 1500. Example: 1200 becomes 1500, while 999 and
																		// 1600 stay as they are. The key is stored even when
																		// no row or no change was found.
																		v.UserVIP_Pt = 1500;
																		SourceDbConn.Update( v );
																}
                            }
                            EvdaFen.IO.Preferences.Instance.SetInt(key, 1);

                            EvdaFen.IO.Preferences.Instance.Save();
                        }
                        SourceDbConn.Close();
                        RestoreDAOStatics();
                    }
                }
            }

            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:fix game time and furnitures");
            {
                if (System.IO.File.Exists(db_source))
                {
                    using (SQLite.SQLiteConnection db = new SQLite.SQLiteConnection(db_source, true))
                    {
                        SaveDAOStatics(db);

                        // Fix wearitem bug
                        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Fix part 1");
                        // Every worn item with ItemId 1583 is changed to 2885 and saved through
                        // the DAO helper, which writes through the temporary connection installed
                        // above. This step has no preference guard, so it runs on every Upgrade.
                        var wornItems = db.Table<UserCharacterWornItem>().Where(x => x.ItemId == 1583);
                        if (wornItems != null)
                        {
                            foreach (var wornItem in wornItems)
                            {
                                wornItem.ItemId = 2885;
                                wornItem.Save();
                            }
                        }

                        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Fix part 2");

                        //Fix if user data time is over
                        var userdata = db.Table<UserData>().FirstOrDefault();
                        if (userdata != null)
                        {
                            // When the stored GameTime exceeds 10000000, the whole value is
                            // subtracted from every furniture NextCleanUpTime and slot ReceiveTime
                            // above zero, each clamped at zero, and GameTime is reset to 0.
                            // Example: GameTime 12000000 with a cleanup time of 12000300 gives
                            // 300; a cleanup time of 11000000 clamps to 0.
                            var threshold_time = 10000000.0f;
                            if (userdata.GameTime > threshold_time)
                            {
                                var data =
                                    new System.Collections.Generic.Dictionary<string, object>();
                                var time_to_sub = userdata.GameTime;
                                data.Add("user_data_game_time", userdata.GameTime);
                                var furnitures = db
                                    .Table<UserFurniture>()
                                    .Where(x => x.NextCleanUpTime > 0.0f).ToList();

                                // The old game time and the counts of affected furniture and slots
                                // go into the LogUpdateGameTime statistics event.
                                data.Add( "user_furnitures", furnitures.Count );

                                EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Fix Furniture time:" + furnitures.Count);
                                {
																		try
																		{
																				foreach (var f in furnitures)
																				{
                                            f.NextCleanUpTime -= time_to_sub;
                                            if (f.NextCleanUpTime < 0.0f)
                                            {
                                                f.NextCleanUpTime = 0.0f;
                                            }
                                            f.Save();
                                        }
                                    }
                                    catch (Exception e2)
                                    {
                                        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Fix Furniture done count error:" + furnitures.Count);
                                        // A failure while shifting furniture is rethrown after a
                                        // breadcrumb. It leaves Upgrade and reaches StartLoadDB's
                                        // handler, which disconnects the manager and skips
                                        // CheckRecovery.
                                        throw e2;
                                    }

																	  var user_slots = db.Table<UserSlot>().Where( x => x.ReceiveTime > 0.0f ).ToList();


                                    data.Add("user_slots", user_slots.Count);
                                    EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Fix UserSlot time");
                                    foreach (var slot in user_slots)
                                    {
                                        {
                                            slot.ReceiveTime -= time_to_sub;
                                            if (slot.ReceiveTime < 0.0f)
                                            {
                                                slot.ReceiveTime = 0.0f;
                                            }
                                            slot.Save();
                                        }
                                    }

                                    // GameTime is reset only after furniture and slots have been
                                    // shifted, so all stored times stay relative to the same zero.
                                    userdata.GameTime = 0.0f; 
                                    userdata.Save();

                                    Mvx.Resolve<StatisticsService>().LogUpdateGameTime(data);
                                }
                            }

                        }

                        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Furniture fix done");


                        db.Close();
                        RestoreDAOStatics();
                    }
                }
            }


            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:DBManager Reconnecting");
            // The manager reconnects only after every direct connection above has closed.
            // TransferPlayerPreference then runs over the manager's own connection.
            databaseManager.Connect();


            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:DBManager Transfer Player Preferences");
            databaseManager.TransferPlayerPreference(databaseManager.Connection);
        }
    }

    /// <summary>
    /// Caps three stored booster times so that none lies more than 259200 past the current
    /// UserData.GameTime. Example: GameTime 1000 gives a cap of 260200, so a stored 300000 is
    /// lowered to 260200 and saved, while 250000 is left alone. Preferences are saved only when a
    /// value changes.
    /// </summary>
    private void CheckBoostTimer()
    {
        var preferences = EvdaFen.IO.Preferences.Instance;

        double tipsBoosterTime = preferences.GetFloat(UserConfigKey.TipsBoosterTime);
        double maxTime = 259200d + UserDataService.UserData.GameTime;
        if (tipsBoosterTime > maxTime)
        {
            preferences.SetFloat(UserConfigKey.TipsBoosterTime, (float)maxTime);
            preferences.Save();
        }

        double soldOutBoosterTime = preferences.GetFloat(UserConfigKey.SoldOutBoosterTime);
        if (soldOutBoosterTime > maxTime)
        {
            preferences.SetFloat(UserConfigKey.SoldOutBoosterTime, (float)maxTime);
            preferences.Save();
        }

        double unuseSoldOutBoosterTime = preferences.GetFloat(UserConfigKey.UnuseSoldOutBoosterTime);
        if (unuseSoldOutBoosterTime > maxTime)
        {
            preferences.SetFloat(UserConfigKey.UnuseSoldOutBoosterTime, (float)maxTime);
            preferences.Save();
        }
    }

    /// <summary>
    /// Disconnects the registered database manager if one resolves and is connected; a missing or
    /// already disconnected manager is ignored.
    /// </summary>
    private void PauseGame(PauseGameMessage message)
    {                
        UnityEngine.Debug.LogError("PauseGame called");
        DatabaseManager databaseManager;
        if (Mvx.TryResolve<DatabaseManager>(out databaseManager))
        {
            if (databaseManager.IsConnected)
            {
                EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("PauseGame:Disconnecting Database");
                UnityEngine.Debug.LogError("PauseGame:Disconnecting Database");
                databaseManager.Disconnect();
            }
        }
    }

    /// <summary>
    /// Reconnects the registered manager only if it resolves and is disconnected, so a resume
    /// without an earlier pause does nothing.
    /// </summary>
    private void ResumeGame(ResumeGameMessage message)
    {                
        UnityEngine.Debug.LogError("ResumeGame called");
        DatabaseManager databaseManager;
        if (Mvx.TryResolve<DatabaseManager>(out databaseManager))
        {
            if (!databaseManager.IsConnected)
            {
                databaseManager.Connect();
                UnityEngine.Debug.LogError("ResumeGame:Connect Database");
                EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("ResumeGame:Connect Database");
            }
        }
    }

    private bool _finishBundleUpdate;
    /// <summary>
    /// Bundle update service resolved in StartBundleUpdate. The callbacks and the enter-game flow
    /// all use it, and several of them check it for null first.
    /// </summary>
    private OmgBundleUpdateService _bus;

    /// <summary>
    /// Setting true writes "Finish Bundle" to the load log; false is stored without a log line.
    /// </summary>
    public bool FinishBundleUpdate
    {
        get { return _finishBundleUpdate; }
        set
        {
            if (value)
            {
                LoadState = "Finish Bundle";
            }
            _finishBundleUpdate = value;
        }
    }

    /// <summary>
    /// Resolves the bundle update service and registers this object as its callback; if resolution
    /// yields null, nothing is registered and no callbacks arrive.
    /// </summary>
    public void StartBundleUpdate()
    {
        _bus = Mvx.Resolve<OmgBundleUpdateService>();
        if (_bus != null)
        {
            _bus.SetupBundleUpdateService(this);
        }
    }

    #region IOmgBundleUpdateServiceCallback
    /// <summary>
    /// Loading-bar shares: setup 20, check for update 5 and initial download 75, which sum to 100.
    /// Each stage start moves _finishedProcess to the sum of the earlier shares, and each progress
    /// callback adds its fraction of the current stage's share.
    /// </summary>
    private const int SetupRatio = 20;
    private const int CheckForUpdateRatio = 5;
    private const int DownloadRatio = 75;

    /// <summary>
    /// _finishedProcess is the float base reached so far; _loadingProcess is the integer figure
    /// shown, truncated toward zero.
    /// </summary>
    private float _finishedProcess = 0.0f;
    public float FinishedProcess { get { return _finishedProcess; } }

    private int _loadingProcess = 0;
    public int LoadingProcess { get { return _loadingProcess; } }

    /// <summary>
    /// Set only by ProgressChecker on the new updater path.
    /// </summary>
    private string _downloadFilesStats;
    public string DownloadFilesStats { get { return _downloadFilesStats; } }

    private string _bundleState = string.Empty;
    /// <summary>
    /// Only a changed value reaches LoadState, so ProgressChecker's repeated "Downloading"
    /// assignments write one log line.
    /// </summary>
    public string BundleState
    {
        get { return _bundleState; }
        set
        {
            if (_bundleState != value)
            {
                _bundleState = value;
                LoadState = _bundleState;
            }
        }

    }

    /// <summary>
    /// Resets both progress values to zero at the start of setup.
    /// </summary>
    public void OnSetupStart()
    {
        _finishedProcess = 0;
        _loadingProcess = 0;
        BundleState = "Setup";
    }

    /// <summary>
    /// Shows a blocking alert on the main thread whose action quits the game. With the new updater,
    /// the checks run in order: disk space, then connectivity, then an extract error message, and
    /// if none applies no alert appears. Otherwise the setup progress error type picks the alert,
    /// and an unknown error also logs setup_3003 with the message.
    /// </summary>
    public void OnSetupFailure()
    {
        EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
        {
            if (_bus != null)
            {
                if (_bus.BundleUpdaterService.UseNewBundleUpdateService)
                {
                    if (_bus.BundleUpdaterService.ExtractInitialBundlesNotEnoughSpace)
                    {
                        ShowAlert(AlertFactory.CreateNotEnoughDiskSpaceAlert("3002", _bus.BundleUpdaterService.InitialBundleRequiredSpace), ForceCloseGame, null);
                    }
                    else if (!EvdaFen.Net.HttpRequest.IsInternetConnectionAvailable)
                    {
                        ShowAlert(AlertFactory.CreateConnectionFailedAlert("3001"), ForceCloseGame, null);
                    }
                    else if (!string.IsNullOrEmpty(_bus.BundleUpdaterService.ExtractInitialBundleErrorMsg))
                    {
                        if (StatisticsService != null)
                        {
                            var data = new Dictionary<string, object>();
                            data.Add("error_msg", _bus.BundleUpdaterService.ExtractInitialBundleErrorMsg);
                            StatisticsService.LogEvent("setup_3003", data);
                        }

                        ShowAlert(AlertFactory.CreateUnknownFailedAlert("3003"), ForceCloseGame, null);
                    }
                }
                else
                {
                    var setupProgress = _bus.ParallelBundleUpdateService.GetSetupProgress();
                    switch (setupProgress.ErrorType)
                    {
                        case EvdaFen.WebService.BundleErrorType.InternetConnection:
                            ShowAlert(AlertFactory.CreateConnectionFailedAlert("3001"), ForceCloseGame, null);
                            break;
                        case EvdaFen.WebService.BundleErrorType.NotEnoughDiskSpace:
                            ShowAlert(AlertFactory.CreateNotEnoughDiskSpaceAlert("3002", setupProgress.GetDiskSpaceRequired()), ForceCloseGame, null);
                            break;
                        case EvdaFen.WebService.BundleErrorType.Unknown:
                            if (StatisticsService != null)
                            {
                                var data = new System.Collections.Generic.Dictionary<string, object>()
                                    {
                                        {"error_msg", _bus.BundleUpdaterService.ExtractInitialBundleErrorMsg}
                                    };
                                StatisticsService.LogEvent("setup_3003", data);
                            }
                            ShowAlert(AlertFactory.CreateUnknownFailedAlert("3003"),
                                ForceCloseGame);
                            break;
                    }
                }
            }
        });
    }

    /// <summary>
    /// Setup success goes straight on to the check for updates.
    /// </summary>
    public void OnSetupComplete()
    {
        if (_bus != null)
            _bus.TryCheckForUpdate();
    }

    /// <summary>
    /// Example: with _finishedProcess at 0, a setup process of 0.5 gives (int)(0 + 0.5 * 20) = 10.
    /// </summary>
    public void OnSetupUpdateProcess(float process)
    {
        _loadingProcess = (int)(_finishedProcess + process * SetupRatio);
    }

    /// <summary>
    /// Sets the base to 20 so that check-for-update progress starts where setup ended.
    /// </summary>
    public void OnCheckForUpdateStart()
    {
        BundleState = "Connecting";
        _finishedProcess = SetupRatio;
        OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Check For Update Start", "1", 1);
    }

    /// <summary>
    /// Polls the check-for-update progress once per second for as long as _bus is set, showing an
    /// alert for connection, disk or unknown errors on each pass; the loop ends only when _bus is
    /// null. An unknown check error closes the game only when the initial bundle progress also
    /// reports unknown; otherwise it logs and polls again.
    /// </summary>
    private IEnumerator CheckForInitialBundleComplete()
    {
        while (true)
        {
            if (_bus != null)
            {
                var progress = _bus.ParallelBundleUpdateService.GetCheckForUpdateProgress();
                switch (progress.ErrorType)
                {
                    case EvdaFen.WebService.BundleErrorType.InternetConnection:
                        ShowAlert(AlertFactory.CreateConnectionFailedAlert("4001"), _bus.CheckForUpdateRetry);
                        break;
                    case EvdaFen.WebService.BundleErrorType.NotEnoughDiskSpace:
                        ShowAlert(AlertFactory.CreateNotEnoughDiskSpaceAlert("4002", progress.GetDiskSpaceRequired()), _bus.CheckForUpdateRetry);
                        break;
                    case EvdaFen.WebService.BundleErrorType.Unknown:
                        var ibp = _bus.ParallelBundleUpdateService.GetInitialBundleProgress();
                        if (ibp.ErrorType == EvdaFen.WebService.BundleErrorType.Unknown)
                        {
                            ShowAlert(AlertFactory.CreateUnknownFailedAlert("4003"), ForceCloseGame);
                        }
                        else
                        {
                            Console.WriteLine("No info yet!!!! Re-Enqueue");
                        }
                        break;
                }
                yield return new EvdaFen.Threading.ContinueAfterSeconds(1.0f);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Records the error state, then on the main thread turns the check-for-update error into an
    /// alert. Connection and disk errors offer CheckForUpdateRetry. An unknown error quits when the
    /// initial bundle progress is also unknown; otherwise it shows a retry alert and starts a new
    /// check at once.
    /// </summary>
    public void OnCheckForUpdateFailure()
    {
        UnityEngine.Debug.Log("Check for update failure!!");
        CFU = CheckForUpdateState.CheckForUpdate_Error;
        CheckOnEnterGame();
        UnityEngine.Debug.LogError("SVM:Check update failure");

        EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
        {
            UnityEngine.Debug.LogError("SVM:Check update failure enqueue running");
            if (_bus != null)
            {
                var progress = _bus.ParallelBundleUpdateService.GetCheckForUpdateProgress();
                switch (progress.ErrorType)
                {
                    case EvdaFen.WebService.BundleErrorType.InternetConnection:
                        ShowAlert(AlertFactory.CreateConnectionFailedAlert("4001"), _bus.CheckForUpdateRetry);
                        break;
                    case EvdaFen.WebService.BundleErrorType.NotEnoughDiskSpace:
                        ShowAlert(AlertFactory.CreateNotEnoughDiskSpaceAlert("4002",progress.GetDiskSpaceRequired()), _bus.CheckForUpdateRetry);
                        break;
                    case EvdaFen.WebService.BundleErrorType.Unknown:
                        var ibp = _bus.ParallelBundleUpdateService.GetInitialBundleProgress();
                        UnityEngine.Debug.LogError("GetInitialDownloadProgress:" + ibp.ErrorType);
                        var ucp = _bus.ParallelBundleUpdateService.GetInitialBundleProgress();
                        if (ucp.ErrorType == EvdaFen.WebService.BundleErrorType.Unknown)
                        {
                            ShowAlert(AlertFactory.CreateUnknownFailedAlert("4003"), ForceCloseGame);
                        }
                        else
                        {
                            ShowAlert(AlertFactory.CreateRetryAlert("4004"));
                            _bus.TryCheckForUpdate();
                        }
                        break;
                }
            }
        });
    }

    /// <summary>
    /// Applies remote settings from the bundle update configuration to GameController and
    /// preferences. Each section has its own try block, so a malformed section is logged and the
    /// next one is still read. Several sections gate features by rollout: a device takes part when
    /// DeviceIdNum is below the rollout value or the rollout marks full coverage.
    /// </summary>
    private void GetConfig()
    {
        try
        {
            object config = null;
            // The social_feature_config section is passed as a Hashtable to VersionController; a
            // missing section only logs on the main thread.
            if (EvdaFen.WebService.BundleUpdateServiceConfiguration.Instance.TryGetValue("social_feature_config", out config))
            {
                if (config is Hashtable)
                {
                    var jsonData = config as Hashtable;
                    if (jsonData != null)
                        this.VersionController.UpdateFromConfigJson(jsonData);
                }
            }
            else
                EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate { UnityEngine.Debug.LogError("not social_feature_config"); });
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }

        try
        {
            object config = null;
            int rollout_control = 0;
            bool enabled = false;
            // When enabled and the rollout parses, devices below the rollout, or every device when
            // it is 100 or more, join the bundle download test with the configured level. Example:
            // rollout 30 includes DeviceIdNum 12 but not 45. A missing key makes the ToString call
            // throw, which ends this section in its catch.
            if (EvdaFen.WebService.BundleUpdateServiceConfiguration.Instance.TryGetValue("bundle_download_setting", out config))
            {
                if (config is Hashtable)
                {
                    var hash = config as Hashtable;
                    if (hash != null &&
                        hash.ContainsKey("enabled") &&
                        Boolean.TryParse(hash["enabled"].ToString(), out enabled))
                    {
                        if (enabled)
                        {
                            if (Int32.TryParse(hash["rollout"].ToString(), out rollout_control))
                            {
                                if (GameController.Instance.DeviceIdNum < rollout_control || rollout_control >= 100)
                                {
                                    GameController.Instance.IsBundleDownloadLevelABTest = true;
                                    var a_level = 0;
                                    if (Int32.TryParse(hash["bundle_download_level"].ToString(), out a_level))
                                    {
                                        GameController.Instance.BundleDownloadABTestLevel = a_level;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
                EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate { UnityEngine.Debug.LogError("not social_feature_config"); });

            var log = string.Format("Bundle AB Test is running? :{0} \nBundle download N level:{1} \nRollout %:{2} \nYour number:{3} \n", enabled, GameController.Instance.BundleDownloadLevel, rollout_control, GameController.Instance.DeviceIdNum);
            GameController.Instance.LogWarning(log);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }

        // Daily quest AB test config
        try
        {
            object config = null;
            int rollout_control = 0;
            bool enabled = false;
            // When enabled with a parsable rollout, every device joins the daily quest test: group
            // A if below the rollout (or when it is 100 or more), otherwise group B. The group is
            // stored and reported. Quest ids are stored whenever the section is enabled, whatever
            // the rollout.
            if (EvdaFen.WebService.BundleUpdateServiceConfiguration.Instance.TryGetValue("daily_quest_setting", out config))
            {
                if (config is Hashtable)
                {
                    var hash = config as Hashtable;
                    if (hash != null &&
                        hash.ContainsKey("enabled") &&
                        Boolean.TryParse(hash["enabled"].ToString(), out enabled))
                    {
                        if (enabled && Int32.TryParse(hash["rollout"].ToString(), out rollout_control))
                        {
                            GameController.Instance.IsDailyQuestABTest = true;
                            var userGroup = string.Empty;
                            if (GameController.Instance.DeviceIdNum < rollout_control || rollout_control >= 100)
                            {
                                userGroup = "A";
                                EvdaFen.IO.Preferences.Instance.SetString(UserConfigKey.DailyQuestGroup, userGroup);
                            }
                            else
                            {
                                userGroup = "B";
                                EvdaFen.IO.Preferences.Instance.SetString(UserConfigKey.DailyQuestGroup, userGroup);
                            }

                            StatisticsService.LogABTestGroup(ABTestGroup.DailyQuestABTest, userGroup);
                        }

                        if (enabled && hash.ContainsKey("daily_quest_ids"))
                        {
                            var taskIds = hash["daily_quest_ids"].ToString();
                            EvdaFen.IO.Preferences.Instance.SetString(UserConfigKey.DailyQuestIds, taskIds);
                        }
                    }
                }
            }
            else
                EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate { UnityEngine.Debug.LogError("not daily_quest_setting_config"); });

            var log = string.Format("Daily quest AB Test is running? :{0} \nRollout %:{1} \nYour number:{2} \n", enabled, rollout_control, GameController.Instance.DeviceIdNum);
            GameController.Instance.LogWarning(log);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }

        try
        {
            object config = null;
            // Each key is applied only when present. The flag values are cast straight to bool, so
            // a non-boolean value throws and the remaining keys of this section are skipped.
            if (EvdaFen.WebService.BundleUpdateServiceConfiguration.Instance.TryGetValue("general_setting",
    out config))
            {
                if (config is Hashtable)
                {
                    var hash = config as Hashtable;
                    if (hash != null && hash.ContainsKey(UserConfigKey.AssetIconLabel))
                    {
                        EvdaFen.IO.Preferences.Instance.SetString(UserConfigKey.AssetIconLabel, hash[UserConfigKey.AssetIconLabel].ToString());
                    }
                    if (hash != null && hash.ContainsKey("enable_deal_collector"))
                    {
                        GameController.Instance.EnableDealCollector = (bool)hash["enable_deal_collector"];
                    }
                    if (hash != null && hash.ContainsKey("enable_contest_winner_item"))
                    {
                        GameController.Instance.EnableContestWinnerItem = (bool)hash["enable_contest_winner_item"];
                    }
                    if (hash != null && hash.ContainsKey("enable_contest_winner_name"))
                    {
                        GameController.Instance.EnableContestWinnerName = (bool)hash["enable_contest_winner_name"];
                    }
                    if (hash != null && hash.ContainsKey(UserConfigKey.FurnitureDownloadPath))
                    {
                        GameController.Instance.FurnitureDownloadPath = hash[UserConfigKey.FurnitureDownloadPath].ToString();
                    }

                    if (hash != null && hash.ContainsKey("enable_video_occasion"))
                    {
                        GameController.Instance.EnableVideoOccasion = (bool)hash["enable_video_occasion"];
                    }
                }
            }
            else
                EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate { });
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e.Message);
        }
        try
        {
            object config = null;
            // Here full coverage needs a rollout of exactly 100: rollout 100 shows the info to
            // every device, while 150 shows it only where DeviceIdNum is below 150. When the
            // section is disabled or unparsable, ShowSpecialDealInfo is left untouched.
            if (EvdaFen.WebService.BundleUpdateServiceConfiguration.Instance.TryGetValue("special_deal_info_config",
                out config))
            {
                if (config is Hashtable)
                {
                    var hash = config as Hashtable;
                    if (hash != null)
                    {
                        bool enabled = false;
                        if (hash.ContainsKey("enabled") && bool.TryParse(hash["enabled"].ToString(), out enabled))
                        {
                            if (enabled)
                            {
                                int rollout = 0;
                                if (int.TryParse(hash["rollout_control"].ToString(), out rollout))
                                {
                                    bool enabledInRange = GameController.Instance.DeviceIdNum < rollout || rollout == 100;
                                    GameController.Instance.ShowSpecialDealInfo = enabledInRange;
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e.Message);
        }
        try
        {
          object config = null;
          // Same rule as the special deal section, applied to DailySpecialFeature.
          if( EvdaFen.WebService.BundleUpdateServiceConfiguration.Instance.TryGetValue("daily_limited_config",out config))
          {
            if (config is Hashtable)
            {
              var hash = config as Hashtable;
              if (hash != null)
              {
                bool enabled = false;
                if (hash.ContainsKey("enabled") && bool.TryParse(hash["enabled"].ToString(), out enabled))
                {
                  if (enabled)
                  {
                    int rollout = 0;
                    if (int.TryParse(hash["rollout_control"].ToString(), out rollout))
                    {
                      bool enabledInRange = GameController.Instance.DeviceIdNum < rollout || rollout == 100;
                      GameController.Instance.DailySpecialFeature = enabledInRange;
                    }
                  }
                }
              }
            }
          }
        }
        catch (Exception e)
        {
          UnityEngine.Debug.LogError(e.Message);  
        }

        // The attribution service is set up and connected only when GameController enables it, and
        // its organic-user flag is logged.
        if (GameController.Instance.EnableTenjin)
        {
            TenjinService.InitializeTenjin("YOUR_TENJIN_API_KEY");
            bool isOrganicUser = TenjinService.IsOrganicUser();
            TenjinService.EnableSendEvent = true;
            TenjinService.Connect();
            UnityEngine.Debug.Log("Referrer - non-organic user: " + isOrganicUser);
        }
        

        // On the first session of a day, the attribution service receives the first-session event
        // along with the device model and graphics details.
        if (IsNewDay)
        {
            TenjinService.SendEvent("DailyFirstSession", 1);
            TenjinService.SendEvent("DeviceModel", EvdaFen.SystemInfo.DeviceModel);
            TenjinService.SendEvent("GraphicsDeviceName", EvdaFen.SystemInfo.GraphicsDeviceName);
            TenjinService.SendEvent("GraphicsDeviceType", EvdaFen.SystemInfo.GraphicsDeviceType.ToString());
            TextureFormat[] formatsToCheck = new TextureFormat[]
            {
                TextureFormat.ETC_RGB4,
                TextureFormat.ETC2_RGBA8,
                TextureFormat.ASTC_RGBA_4x4,
                TextureFormat.ASTC_RGBA_8x8,
                TextureFormat.ASTC_RGBA_12x12
            };

            foreach (TextureFormat format in formatsToCheck)
            {
                bool isSupported = EvdaFen.SystemInfo.SupportsTextureFormat(format);
            } 

        }

        try
        {
            object config = null;
            config = null;

            // The social section decides maintenance and whether social features are on. When
            // enabled, is_maintain is read first. A device in blocked_device_id is forced into
            // maintenance with social features off, and a device in development_device gets them
            // on. Otherwise the third dot-separated part of the app version must appear in
            // version_enable. Each device match returns from GetConfig at once.
            if (EvdaFen.WebService.BundleUpdateServiceConfiguration.Instance.TryGetValue("social", out config))
            {
                if (config is Hashtable)
                {
                    var hash = config as Hashtable;
                    if (hash != null)
                    {
                        // enabled needs both the key and a boolean value; a missing key leaves the
                        // whole section without effect.
                        bool enabled = hash.ContainsKey("enabled") && (bool) hash["enabled"];

                        if (enabled)
                        {
                            GameController.Instance.IsMaintain = (bool) hash["is_maintain"];
                            if (hash.ContainsKey("social_msg"))
                            {
                                GameController.Instance.SocialMsg = (string)hash["social_msg"];
                            }

                            if (hash.ContainsKey("blocked_device_id")) //blocked unique device ids
                            {
                                string[] blockedList = hash["blocked_device_id"].ToString().Split(',');
                                bool hasBlocked = false;
                                for (int i = 0; i < blockedList.Length; i++)
                                {
                                    if (string.Equals(EvdaFen.SystemInfo.DeviceUniqueIdentifier, blockedList[i]))
                                    {
                                        hasBlocked = true;
                                        break;
                                    }
                                }
                                if (hasBlocked)
                                {
                                    GameController.Instance.IsMaintain = true;
                                    GameController.Instance.IsSocialFeatureEnabled = false;
                                    return;
                                }

                            }
                            
                            if (hash.ContainsKey("development_device"))
                            {
                                string[] blockedList = hash["development_device"].ToString().Split(',');
                                bool hasBlocked = false;
                                for (int i = 0; i < blockedList.Length; i++)
                                {
                                    if (string.Equals(EvdaFen.SystemInfo.DeviceUniqueIdentifier, blockedList[i]))
                                    {
                                        hasBlocked = true;
                                        break;
                                    }
                                }
                                if (hasBlocked)
                                {
                                    GameController.Instance.IsSocialFeatureEnabled = true;
                                    return;
                                }

                            }

                            if (hash.ContainsKey("version_enable")) // Version enable
                            {
                                string[] blockedList = hash["version_enable"].ToString().Split(',');
                                bool hasBlocked = false;
                                // Example: version 1.2.7 yields "7", so version_enable "5,7" keeps
                                // social features on and "5,6" turns them off.
                                var currentVersion = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion.Split('.')[2];

                                for (int i = 0; i < blockedList.Length; i++)
                                {
                                    if (string.Equals(currentVersion, blockedList[i]))
                                    {
                                        hasBlocked = true;
                                        break;
                                    }
                                }
                                if (!hasBlocked)
                                {
                                    GameController.Instance.IsSocialFeatureEnabled = false;
                                    return;
                                }

                            }

                            // Reached when neither device list matched and the version check
                            // passed or version_enable was absent.
                            GameController.Instance.IsSocialFeatureEnabled = true;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }


    /// <summary>
    /// Records the completed state, which CheckOnEnterGame logs, and reports the event.
    /// </summary>
    public void OnCheckForUpdateComplete()
    {
        CFU = CheckForUpdateState.CheckForUpdate_Complete;
        CheckOnEnterGame();
        OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Check For Update Complete", "1", 1);
    }

    public void OnCheckForUpdateProcess(float process)
    {
        // Example: with the base at 20, a process of 0.4 gives (int)(20 + 0.4 * 5) = 22.
        _loadingProcess = (int)(_finishedProcess + process * CheckForUpdateRatio);
    }

    public void OnInitialDownloadStart()
    {
        BundleState = "Downloading";
        // Sets the base to 25, the setup and check shares combined.
        _finishedProcess = (SetupRatio + CheckForUpdateRatio);
        OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Initial Download Start", "1", 1);
    }

    /// <summary>
    /// All three error types offer InitialDownloadRetry, so a download failure does not close the
    /// game from here.
    /// </summary>
    public void OnInitialDownloadFailure()
    {
        IDS = InitialDownloadState.InitialDownload_Error;
        CheckOnEnterGame();
        EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            if (_bus != null)
            {
                var upb = _bus.ParallelBundleUpdateService.GetUpdatedBundleProgress();
                var ucp = _bus.ParallelBundleUpdateService.GetInitialDownloadProgress();
                UnityEngine.Debug.Log("Initial Download error:" + ucp.ErrorType + ":" + ucp.Progress);
                UnityEngine.Debug.Log("update Download error:" + upb.ErrorType + ":" + upb.Progress);
                switch (ucp.ErrorType)
                {
                    case EvdaFen.WebService.BundleErrorType.InternetConnection:
                        ShowAlert(AlertFactory.CreateConnectionFailedAlert("5001"), _bus.InitialDownloadRetry);
                        break;
                    case EvdaFen.WebService.BundleErrorType.NotEnoughDiskSpace:
                        ShowAlert(AlertFactory.CreateNotEnoughDiskSpaceAlert("5002", ucp.GetDiskSpaceRequired()), _bus.InitialDownloadRetry);
                        break;
                    case EvdaFen.WebService.BundleErrorType.Unknown:
                        ShowAlert(AlertFactory.CreateUnknownFailedAlert("5003"), _bus.InitialDownloadRetry);
                        break;
                }
            }
            sw.Stop();
        });
    }

    /// <summary>
    /// Download time is reported only when OnInitialDownloadProcess ran at least once, since that
    /// call started the timer and set needDownload; when no progress callback came, nothing is
    /// reported.
    /// </summary>
    public void OnInitialDownloadComplete()
    {
        IDS = InitialDownloadState.InitialDownload_Complete;
        CheckOnEnterGame();
        if (needDownload)
        {
            TempUserStatLogger.DownloadingBundleTime.Stop();
            var downloadingTime = (int)TempUserStatLogger.DownloadingBundleTime.Elapsed.TotalSeconds;
            Mvx.Resolve<StatisticsService>().LogBundleDownloadFinished(downloadingTime);
            OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Initial Download Complete", "" + downloadingTime, 1);
        }
    }

    /// <summary>
    /// Set by the first download progress callback; it tells OnInitialDownloadComplete that a
    /// download actually happened.
    /// </summary>
    private bool needDownload = false;

    public void OnInitialDownloadProcess(float process)
    {
        if (!needDownload)
        {
            TempUserStatLogger.DownloadingBundleTime.Start();
            Mvx.Resolve<StatisticsService>().LogBundleDownloadStart();
            needDownload = true;
        }
        // Example: with the base at 25, a process of 0.6 gives (int)(25 + 0.6 * 75) = 70.
        _loadingProcess = (int)(_finishedProcess + process * DownloadRatio);
    }

    /// <summary>
    /// The connection-failed alert's action hands control back to the bundle service's
    /// NotEnoughContentToProceedAndNoInternetConnection.
    /// </summary>
    public void OnNotEnoughContentToProceedAndNoInternetConnection()
    {
        UnityEngine.Debug.Log("Not enough content to proceed and no internet connection");
        EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
        {
            ShowAlert(AlertFactory.CreateConnectionFailedAlert("2001"),
                _bus.NotEnoughContentToProceedAndNoInternetConnection);
        });
    }
    #endregion IOmgBundleUpdateServiceCallback

    #region Flags

    /// <summary>
    /// State set by the initial download callbacks; within this class it is read only by
    /// CheckOnEnterGame's log line.
    /// </summary>
    public enum InitialDownloadState
    {
        InitialDownload_WaitCallback,
        InitialDownload_Error,
        InitialDownload_Complete,
    }

    public InitialDownloadState IDS = InitialDownloadState.InitialDownload_WaitCallback;

    /// <summary>
    /// State set by the check-for-update callbacks and logged alongside IDS.
    /// </summary>
    public enum CheckForUpdateState
    {
        CheckForUpdate_WaitCallback,
        CheckForUpdate_Error,
        CheckForUpdate_Complete,
    }

    public CheckForUpdateState CFU = CheckForUpdateState.CheckForUpdate_WaitCallback;

    /// <summary>
    /// Counts OnEnterGame entries so that the load sequence starts only once.
    /// </summary>
    private int OnEnterGameCount = 0;

    /// <summary>
    /// Only logs the current IDS and CFU pair; it does not start entering the game.
    /// </summary>
    public void CheckOnEnterGame()
    {
        UnityEngine.Debug.Log("<color=cyan>EnterGameCheck:" + IDS + ":" + CFU + "</color>");
    }

    /// <summary>
    /// One-shot timeout created in OnEnterGame and stopped by InitGameController.
    /// </summary>
    private System.Timers.Timer aTimer;

    /// <summary>
    /// Runs on a timer thread when InitGameController has not stopped the timer in time. It reports
    /// the breadcrumb trail and the interval as EnterGameTimeout.
    /// </summary>
    private void OnTimedEvent(System.Object source, ElapsedEventArgs e)
    {
        var data = new System.Collections.Generic.Dictionary<string, object>();
        var bc = EvdaFen.Diagnostics.EvdaFenCrashReporter.Instance.GetBreadCrumbsString();
        data.Add("BreadCrumbs", bc);
        data.Add("TimeoutValue", ((System.Timers.Timer)source).Interval);
        StatisticsService.LogEvent("EnterGameTimeout", data);
    }

    /// <summary>
    /// Starts the database phase. Every call logs EnterGame, but only the first goes further. It
    /// arms the timeout, starts swstart, marks bundle progress complete, calls RemoveCB and runs
    /// StartLoadDB. The continuation connects the database, initialises services, wires the game
    /// controller and then either begins recovery downloads or goes straight to InitGameController.
    /// </summary>
    public void OnEnterGame()
    {
        Mvx.Resolve<StatisticsService>().LogEvent("EnterGame", "{\"Event\":\"EnterGame\"}");
        if (OnEnterGameCount >= 1)
        {
            UnityEngine.Debug.Log("On Enter Game called more than once");
            return;
        }
        OnEnterGameCount++;

        aTimer = new System.Timers.Timer();
        aTimer.Elapsed += OnTimedEvent;
        aTimer.Stop();
        // 2 * 60 * 1000 = 120000 ms, and with AutoReset false the timer fires at most once.
        aTimer.Interval = 2 * 60 * 1000;
        aTimer.AutoReset = false;
        aTimer.Start();
        swstart.Start();

        // Marks the bundle phase finished; recovery mode later drops the base back to 25.
        _finishedProcess = 100.0f;
        _bus.RemoveCB();

        BundleState = "Loading Database";
        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:StartLoadDB");
        StartLoadDB(() =>
        {
            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:StartLoadDBCallback_Continue Load");
            UnityEngine.Debug.Log("Continuing with the load after everything is ok");
            DatabaseManager databaseManager = Mvx.Resolve<DatabaseManager>();
            // CheckRecovery left the manager disconnected, so it is connected again here before
            // the user data service is initialised.
            databaseManager.Connect();
            BundleState = "Database Loaded";

            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:Init UserData Service");
            UserDataService.Init();
            if (UserDataService != null)
            {
                if (Mvx.CanResolve<OmgCrossPromoService>())
                {
                    var crossPromo = Mvx.Resolve<OmgCrossPromoService>();
                    crossPromo.Init();
                }
            }
            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:Check and start daily backup");
            // A daily cloud backup starts only when a backup zip path is set.
            if (!string.IsNullOrEmpty(GameController.Instance.UserBackupZipPath))
            {
                EvdaFen.UserService.StandardCloudBackupManager.DailyBackup(UserDataService.UserData.UserLevel,
                    FacebookService.FacebookId, GameController.Instance.UserBackupZipPath);
            }

            // The game controller receives this session's user data and bundle services, and a
            // contest service is created only if none exists yet.
            GameController.Instance.UserDataService = UserDataService;
            GameController.Instance.OmgBundleUpdateService = _bus;
            _bus.GameController = GameController.Instance;
            if( GameController.Instance.ContestService == null )
            {
                GameController.Instance.ContestService = new ContestService(UserDataService );
            }
            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:Start background downloading");
            if (UserDataService.UserData.UserLevel > 1) // don't do background download before level 2,
            {
                _bus.StartBackgroundDownload();
            }
            // The persisted RecoveryMode preference, set by Init after an app update or by a cloud
            // restore, picks the path. Recovery sets progress to 25 and queues WaitForPackingList
            // and ProgressChecker, whose callback runs InitGameController once bundles are ready.
            // Otherwise Breakout and FinishBundleUpdate are set and InitGameController runs at
            // once.
            IsRecoveryMode = EvdaFen.IO.Preferences.Instance.GetBool("RecoveryMode");
            var plCount = GameController.Instance.OmgBundleUpdateService.ProgressList.Count;
            UnityEngine.Debug.Log("Recovery mode flag:" + IsRecoveryMode);
            UnityEngine.Debug.Log("Progress list count:" + plCount);
            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:RecoveryModeFlag:" + IsRecoveryMode);
            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:ProgressListCount:" + plCount);
            if (IsRecoveryMode)
            {
                _finishedProcess = 25.0f;
                _loadingProcess = (int)_finishedProcess;
                BundleState = "Updating";
                EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:RecoveryMode started");
                EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(WaitForPackingList());

                EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(ProgressChecker());
            }
            else
            {
                Breakout = true;
                FinishBundleUpdate = true;
                EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:InitGameController");
                InitGameController();
            }
            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:DB Callback stage 1");

            // The first entry after a version change is reported, and PreviousVersion is updated
            // so later sessions on the same version skip it.
            if( UserDataService.UserData.PreviousVersion != EvdaFen.ApplicationDetails.CurrentDetails.ApplicationVersion )
            {
                StatisticsService.LogUpgradedUserEnterGame();
                UserDataService.UserData.PreviousVersion = EvdaFen.ApplicationDetails.CurrentDetails.ApplicationVersion;
                UserDataService.UserData.Save();
            }
            // Texture loader exceptions are routed to the bundle service's DownloadMissingFile.
            EvdaFen.Loader.UITextureLoader.ExceptionCallback = GameController.Instance.OmgBundleUpdateService.DownloadMissingFile;
            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:DB Callback stage 2");


            // Once a day this logs VIP points and resets the assist counters: tasks with TaskType
            // "34" in state "started" get SuccessAssistTaskCount 0, and
            // UserData.SuccessfulAssistCount is reset.
            if( IsNewDay )
            {
                OmgGoogleAnalyticsService.Instance.LogEvent("VIP_Point", string.Format("VIP_{0}", UserDataService.UserData.UserVIP_Level), string.Format("LEVEL_{0}", UserDataService.UserData.UserLevel), UserDataService.UserData.UserVIP_Pt );

                var taskList = UserDataService.GetUserTaskTable().ToArray();
                foreach (var userTask in taskList)
                {
                    if (UserDataService.HasTask(userTask.TaskId) &&
                        UserDataService.GetTask(userTask.TaskId).TaskType == "34" &&
                        userTask.State == "started")
                    {
                        userTask.SuccessAssistTaskCount = 0;
                        userTask.Save();
                    }
                }

                UserDataService.UserData.SuccessfulAssistCount = 0;
                UserDataService.UserData.Save();
            }
            EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:DB Callback done");
        });
    }

    #endregion Flags

    /// <summary>
    /// Coroutine that ends recovery: its callback clears the persisted RecoveryMode, sets Breakout
    /// and FinishBundleUpdate and runs InitGameController. With the new updater the callback runs
    /// after CheckAndDownloadBundles while still in recovery, or right away otherwise; with the old
    /// updater CheckAndDownloadBundles is always called first. The body has no yield before its
    /// end.
    /// </summary>
    private IEnumerator WaitForPackingList()
    {
        if (GameController.Instance.OmgBundleUpdateService.UseNewBundleUpdateService)
        {

            Stopwatch sw = new Stopwatch();
            sw.Reset();
            sw.Start();
            UnityEngine.Debug.Log("PackingList Downloaded and created!!! and is recovery mode? " + IsRecoveryMode);
            System.Action calledBack = () =>
            {
                UnityEngine.Debug.Log("callback");
                sw.Stop();
                UnityEngine.Debug.LogError("wait for packing list callback");
                EvdaFen.IO.Preferences.Instance.SetBool("RecoveryMode", false);
                EvdaFen.IO.Preferences.Instance.Save();
                IsRecoveryMode = false;
                Breakout = true;
                FinishBundleUpdate = true;
                InitGameController();

                OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Recovery Mode End", "1", 1);
            };

            if (IsRecoveryMode)
            {
                GameController.Instance.OmgBundleUpdateService.CheckAndDownloadBundles(UserDataService.UserData.UserLevel, calledBack);
                
            }
            else
            {
                calledBack();
            }

        }
        else
        {
            Stopwatch sw = new Stopwatch();
            sw.Reset();
            sw.Start();
            UnityEngine.Debug.Log("PackingList Downloaded and created!!!");
            {
                EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:WaitForPackingList Started");

                GameController.Instance.OmgBundleUpdateService.CheckAndDownloadBundles(
                    UserDataService.UserData.UserLevel,
                    () =>
                    {
                        sw.Stop();
                        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:WaitForPackingList Ended Callback");
                        EvdaFen.IO.Preferences.Instance.SetBool("RecoveryMode", false);
                        EvdaFen.IO.Preferences.Instance.Save();
                        IsRecoveryMode = false;
                        Breakout = true;
                        FinishBundleUpdate = true;
                        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:WaitForPackingList Ended InitGame Controller");
                        InitGameController();

                        OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Recovery Mode End", "1", 1);
                        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:WaitForPackingList Ended InitGame Controller Done");
                    });

            }
        }
        yield break;
    }

    /// <summary>
    /// Updates the loading figure every half second until Breakout turns true. While the new
    /// updater still has downloads pending, or the old ProgressList is non-empty, progress is 25
    /// plus 75 times GetDownloadProgress; example: 0.4 gives 25 + 30 = 55. Only the new updater
    /// path refreshes the file status text.
    /// </summary>
    private IEnumerator ProgressChecker()
    {
        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:ProgressChecker Started");
        while (!Breakout)
        {
            if (GameController.Instance.OmgBundleUpdateService.BundleUpdaterService.UseNewBundleUpdateService &&
                (GameController.Instance.OmgBundleUpdateService.NewBundleDownloadProgressDict.Count > 0 ||
                 !GameController.Instance.OmgBundleUpdateService.IsInitialBundleDownloaded
                 || !GameController.Instance.OmgBundleUpdateService.IsOutdatedBundlesDownloaded))
            {
                BundleState = "Downloading";
                _finishedProcess = 25.0f + 75.0f * GameController.Instance.OmgBundleUpdateService.GetDownloadProgress();
                _downloadFilesStats = GameController.Instance.OmgBundleUpdateService.GetDownloadFilesStatus();
                _loadingProcess = (int)(_finishedProcess);
            }
            else if (GameController.Instance.OmgBundleUpdateService.ProgressList.Count > 0)
            {
                BundleState = "Downloading";
                _finishedProcess = 25.0f + 75.0f * GameController.Instance.OmgBundleUpdateService.GetDownloadProgress();
                _loadingProcess = (int)(_finishedProcess);

            }

            yield return new EvdaFen.Threading.ContinueAfterSeconds(0.5f);
        }
        EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:ProgressChecker Ended");
    }

    /// <summary>
    /// Quits the application; it is the action of the fatal setup and unknown-error alerts.
    /// </summary>
    private void ForceCloseGame()
    {
        UnityEngine.Application.Quit();
    }

    /// <summary>
    /// Also just quits the application.
    /// </summary>
    private void ShowMoreGames()
    {
        UnityEngine.Application.Quit();
    }

    /// <summary>
    /// Polls every half second until no alert exists, then runs the action. CheckRecovery uses it
    /// so that the restore prompt does not overlap another alert.
    /// </summary>
    private IEnumerator WaitAndShowAlertAction(System.Action action)
    {
        IMvxUserInteraction userInteraction = Mvx.Resolve<IMvxUserInteraction>();

        while (userInteraction.IsAlertExist)
        {
            yield return new EvdaFen.Threading.ContinueAfterSeconds(0.5f);
        }
        action();
    }
}
