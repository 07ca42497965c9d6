/*
 * Boots the Unity side of the app and keeps a set of rolling, size-capped text logs. Awake
 * registers details for each skin. Start then wires up storage, preferences, the transaction logs,
 * the MvvmCross setup, messaging and statistics before starting the UI. OnPause, OnResume and
 * OnApplicationQuit check that setup finished before publishing messages or releasing services.
 * The nested TransactionLog rewrites its whole file on each entry, overwriting lines from a moving
 * NextLogLine, and Init must run before the first write to pick that position. HandleLog feeds
 * Unity errors and exceptions into DebugLog.
 */
using System;
using System.Globalization;
using System.IO;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Platform;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Unity.Platform;
using SellaZo;

using Cirrious.MvvmCross.ViewModels;
using EvdaFen;
using EvdaFen.Threading;

using EvdaFen.Data;
using EvdaFen.WebService;
using EvdaFen.UserService;

using System.Collections.Generic;
using System.Linq;

using SellaZo.Services;
using EvdaFen.Net;
using EvdaFen.Net.Datamodel;
using EvdaFen.IO;
using EvdaFen.IO.Compression;
using EvdaFen.IO.Compression.TinyInflater;
using EvdaFen.Imaging.JpegTurbo;
using EvdaFen.Imaging;

using EvdaFen.Diagnostics;
using UnityEngine;
using Prime31;



public partial class AppDelegate : ApplicationDelegate, IMvxApplicationDelegate
{
	/// <summary>
	/// Selects which entry of ApplicationDetailsSettings is current; that array is indexed by the
	/// enum's integer value, so it needs an element for every value.
	/// </summary>
	public ApplicationSkin ApplicationSkin;    
    public HttpRequest.LoadLocation LoadLocation;
    public EvdaFenApplicationDetails[] ApplicationDetailsSettings;
    private Setup setup;
	/// <summary>
	/// Resolved in Start only after setup.Initialize, so it stays null if startup fails before that
	/// point.
	/// </summary>
	private IMvxMessenger mvxMessenger;
	/// <summary>
	/// Kept so the restart subscription stays alive, because MvvmCross messenger subscriptions are
	/// released once their token is no longer referenced.
	/// </summary>
	private MvxSubscriptionToken restartGameToken;

	/// <summary>
	/// Shared across the app and created in Start, so they are null until Start reaches that step.
	/// </summary>
	public static TransactionLog CoinLog;
	public static TransactionLog GemLog;
	public static TransactionLog DebugLog;
	public static TransactionLog TimeLog;
	public static TransactionLog PurchaseLog;
	public static TransactionLog OldPurchaseLog;
	public static TransactionLog VipPointLog;
	public static TransactionLog ProfileLog;
	/// <summary>
	/// Serializes HandleLog, which Unity may call from several threads at once.
	/// </summary>
	private object LogObject = new object();

	public class TransactionLog{
		public string[] DataFormat;
		public string LogFileName = "TransactionLog";
		public string LogFilePath= string.Empty;
		/// <summary>
		/// Zero-based line index where the next entry is written; Init and each write update it.
		/// </summary>
		public int NextLogLine= 1;
		/// <summary>
		/// Used both to stamp new entries and to recognise dated rows when Init chooses where to
		/// write.
		/// </summary>
		string format = "yy-MM-dd HH:mm:ss";
		
		/// <summary>
		/// Once an entry would end past this index, the next write wraps back to the top of the
		/// file.
		/// </summary>
		public int MAXLINE = 1000;

		/// <summary>
		/// Per-thread guard: reporting a failure through UnityEngine.Debug reaches HandleLog, which
		/// writes to DebugLog through this same method, so the flag stops a failing write on that
		/// thread from recursing without end.
		/// </summary>
		[ThreadStatic]
		static bool reportingFailure;

		public TransactionLog(string path){
			this.LogFilePath = path;
		}
		
		public TransactionLog(string name, string path){
			this.LogFileName = name;
			this.LogFilePath = path;
		}

		public void LogToTransactionFile(string msg, bool withDate = true){
			try{
				string newMagLine = msg;
				if(withDate)
					newMagLine = string.Format("{0},{1}",DateTime.UtcNow.ToString(format),msg);

                // Counts how many lines the entry spans, so that the same number of old lines is
                // replaced.
                StringReader strReader = new StringReader(newMagLine);
                int msgLine = 0;
                while (strReader.ReadLine() != null)
                    msgLine++;

				// If the file is missing this throws and the write is only reported, so Init,
				// which creates the file, must run first.
				string[] fileContent = File.ReadAllLines (this.LogFilePath);
				bool tryFindMark = false;
				int tempCurrentLogLine = 0;
				using(StreamWriter newTask = new StreamWriter(this.LogFilePath))
				{
					lock(newTask){
						int tempCount = 0;
						// tempCount rises on every pass, so it equals i at the top of each
						// iteration.
						for(int i = 0; i < fileContent.Length; i++)
						{
							int endLogLine = this.NextLogLine + msgLine;
							
							// Skips the old lines after NextLogLine that the multi-line entry has
							// taken over.
							if(tryFindMark && i > this.NextLogLine && i < endLogLine){
								tempCount ++;
								continue;
							}
							
							string s = fileContent[i];

							if(tempCount == this.NextLogLine)
							{
								newTask.WriteLine(newMagLine);
								tempCurrentLogLine = tempCount;
								tryFindMark =  true;
							}
							else
							{
								newTask.WriteLine(s);
							}
							newTask.Flush();
							tempCount ++;
						}
						
						// An empty file gets the header row first, so the entry lands at index 1.
						if(tempCount == 0 && this.DataFormat != null){
							newTask.WriteLine(string.Join(",", this.DataFormat));
							tempCount ++;
						}
						
						// NextLogLine was at or beyond the end of the file, so the entry is
						// appended and its index recorded.
						if(!tryFindMark){
							newTask.WriteLine(newMagLine);
							tempCurrentLogLine = tempCount++;
						}
						
						newTask.Close();
						
						// Moves the write position to just past this entry, wrapping when the cap
						// is passed.
						this.NextLogLine = this.GetNextLogNumberByDate(tempCurrentLogLine,msgLine);
					}
				}
			}
			catch (System.Exception ex) {
				if(!reportingFailure){
					reportingFailure = true;
					try{
						UnityEngine.Debug.LogException (ex);
					}
					finally{
						reportingFailure = false;
					}
				}
			}
		}
		
		int GetNextLogNumberByDate(int currentLine, int msgLine){
			using(StreamReader newTask = new StreamReader (this.LogFilePath)) {
				int tempCount = 0;
				int nextLine = 0;
				string fileSingleLine;
				DateTime tempDateTime;
				
				
				while ((fileSingleLine = newTask.ReadLine ()) != null) {
					
					if(tempCount > currentLine){
						string[] formSplit = fileSingleLine.Split(new char[]{','});
						if(formSplit.Length > 0 && DateTime.TryParseExact(formSplit[0],format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out tempDateTime)){
							nextLine = tempCount;
							break;
						}
					}
					tempCount++;
				}

				int checkOutindxCount = currentLine + msgLine;
                if (checkOutindxCount > this.MAXLINE)
                    checkOutindxCount = this.DataFormat == null ? 0 : 1;
				
				newTask.Close();
                return checkOutindxCount;
			}
		}

		/// <summary>
		/// max number of line
		/// </summary>
		/// <param name="maxLine">Max line.</param>
		public string Init(int maxLine){
			this.MAXLINE = maxLine;
			return this.Init();
		}

		/// <summary>
		/// Init the specified dataFormat.
		/// </summary>
		/// <param name="dataFormat">Data format.</param>
		public string Init(string[] dataFormat = null){
			DataFormat = dataFormat;
			List<string> fileStr = new List<string>();
			string smallestSetLine = string.Empty;
			// Creating an empty file here lets the reader below and later writes open it.
			if(!File.Exists(this.LogFilePath)){
				var fileStream = File.Create(this.LogFilePath);
				fileStream.Close();
			}
			string fileSingleLine;
            
			
			// MinValue marks that no dated row has been seen yet.
			DateTime smallestDateTime = DateTime.MinValue;
			DateTime tempDateTime = DateTime.UtcNow;
            int lastLogFileLinePlus1 = 0;
            
			using(StreamReader newTask = new StreamReader (this.LogFilePath)) {
                
				while ((fileSingleLine = newTask.ReadLine ()) != null) {
					string[] formSplit = fileSingleLine.Split(new char[]{','});
					if(formSplit.Length > 0 && DateTime.TryParseExact(formSplit[0],format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out tempDateTime)){
						if(smallestDateTime == DateTime.MinValue){
							smallestDateTime = tempDateTime;
							this.NextLogLine = lastLogFileLinePlus1;
							smallestSetLine = fileSingleLine;
						}
						else if(tempDateTime.Subtract(smallestDateTime).TotalSeconds < 0){
							smallestDateTime = tempDateTime;
                            this.NextLogLine = lastLogFileLinePlus1;
							smallestSetLine = fileSingleLine;
						}
					}
                    lastLogFileLinePlus1++;
					fileStr.Add(fileSingleLine);
				}

                // Below the cap, appending at the end overrides the oldest-row choice.
                if (lastLogFileLinePlus1 < this.MAXLINE)
                    this.NextLogLine = lastLogFileLinePlus1;

				newTask.Close();
                // At MAXLINE + 50 lines or more, the file is deleted and the recursive Init
                // recreates it empty with NextLogLine 0, but this call still returns the oldest
                // row read before deletion.
                if (lastLogFileLinePlus1 >= this.MAXLINE + 50)
                {
                    File.Delete(this.LogFilePath);
                    this.Init(dataFormat);
                }
			}
            
			return smallestSetLine;
		}
		
		/// <summary>
		/// Counts lines by reading the whole file, and throws if the file does not exist.
		/// </summary>
		public int TotalLines(){
			int tempLine = 0;
			using(StreamReader newTask = new StreamReader (this.LogFilePath)) {
				while (newTask.ReadLine () != null) {
					tempLine ++;
				}
			}
			
			return tempLine;
		}
	}
	
	
    public AppDelegate() { }
    
    /// <summary>
    /// Looks up the array by the skin's integer value, so the array order must follow the enum.
    /// </summary>
    public override ApplicationDetails CurrentApplicationDetails {
        get {
            return this.ApplicationDetailsSettings[(int)this.ApplicationSkin];
        }
    }
    
	/// <summary>
	/// Moves PurchaseLog's file to OldPurchaseLog's path when the old file is missing and the
	/// current one exists. Otherwise it only runs Init on OldPurchaseLog, creating its file if
	/// needed. Both logs must already have been constructed by Start.
	/// </summary>
	private void BackupOldLog()
	{
		if(System.IO.File.Exists(AppDelegate.OldPurchaseLog.LogFilePath) == false && System.IO.File.Exists(AppDelegate.PurchaseLog.LogFilePath) == true)
		{		System.IO.File.Move (AppDelegate.PurchaseLog.LogFilePath, AppDelegate.OldPurchaseLog.LogFilePath);	
		}
		else
		{		AppDelegate.OldPurchaseLog.Init();
		}
	}

    /// <summary>
    /// Initializes the native wrapper libraries; Start calls this after base.Start and before
    /// storage and logs are set up.
    /// </summary>
    private void InitLibraryEnumerator() {
        TinyInflaterWrapper.InitLibrary();
        JpegTurboWrapper.InitLibrary();
        ImagingWrapper.InitLibrary();
    }

    /// <summary>
    /// Runs startup in a fixed order: main thread and network state, native libraries, skin and
    /// storage, logs, log forwarding, MvvmCross setup, messaging, cloud backup, and finally the UI.
    /// Any exception stops the sequence where it happened and is logged, leaving later steps
    /// undone; the setup state checks in the lifecycle methods cover that case.
    /// </summary>
    protected override void Start() {
        try {
            ThreadService.SetMainThread();
            // Unity's reachability value is cast straight to the library enum, so the two enums
            // must share numeric values.
            NetworkStatus.NetworkReachability = (NetworkStatus.AdapterConnectivity)Application.internetReachability;
            base.Start();

            this.InitLibraryEnumerator();
            Prime31.Facebook.instance.prepareForMetroUse(this.gameObject, this);
            // The skin is set before its details are passed to storage and preferences.
            ApplicationDetails.CurrentSkin = this.ApplicationSkin;
            StoragePath.Instantiate(ApplicationDetails.CurrentDetails);
            Preferences.Instantiate(StoragePath.Instance, ApplicationDetails.CurrentDetails);

            // Every log lives in the secure documents folder with a .dk extension.
            string logPath = StoragePath.Instance.GetSecureDocumentPath() + "/";

			CoinLog = new TransactionLog("CoinTransactionLog",logPath + "CoinTransactionLog.dk");
			GemLog = new TransactionLog("GemTransactionLog",logPath + "GemTransactionLog.dk");
			DebugLog = new TransactionLog("DebugLog",logPath + "DebugLog.dk");
			TimeLog = new TransactionLog("TimeLog",logPath + "TimeLog.dk");
			PurchaseLog = new TransactionLog("PurchaseLog",logPath + "PurchaseLog.dk");
			OldPurchaseLog = new TransactionLog("OldPurchaseLog",logPath + "OldPurchaseLog.dk");
			VipPointLog = new TransactionLog("VipPointLog",logPath + "VipPointLog.dk");
			ProfileLog = new TransactionLog("ProfileLog",logPath + "ProfileLog.dk");

			// Only these five logs get header rows. DebugLog and ProfileLog get line caps instead,
			// and OldPurchaseLog is constructed but not initialized here.
			CoinLog.Init(new string[]{"date","currency type","in/out","amount","from","balance"});
			GemLog.Init(new string[]{"date","currency type","in/out","amount","from","balance"});
			TimeLog.Init(new string[]{"state","local_time","unbaise_time","unbaise_time_offset","game_time","elapsed_time", "current_time", "server_time","calculated"});
			PurchaseLog.Init(new string[]{"date","type","status","amount","balance","quantity","sku"});
			VipPointLog.Init(new string[]{"date","amount","from","balance","vip_level"});

			DebugLog.Init(1000);
			// The leading newline and the trailing marker make this start entry span several
			// lines, which the log replaces as one block.
			DebugLog.LogToTransactionFile(string.Format("\n{0}",string.Join(",",new string[]{
				"Start Game"
				,string.Format("{0}\n{1}",string.Empty,string.Empty) + "\n======end=====\n\n"
			})),true);

			// Subscribed only after DebugLog exists, because HandleLog writes to it.
			Application.logMessageReceivedThreaded += HandleLog;
			ProfileLog.Init(100);

            setup = new Setup(this);
            // From here on, setup's state is what OnPause, OnResume and OnApplicationQuit check
            // before touching services.
            setup.Initialize();
            
            mvxMessenger = Mvx.Resolve<IMvxMessenger>();
            this.restartGameToken = this.mvxMessenger.SubscribeOnMainThread<RestartGameMessage>(this.OnRestartGame);                 
            
            Mvx.Resolve<StatisticsService>().LogEvent("Startup", "{\"Event\":\"CloudBackup_Start\"}");
            // The cloud backup zip is made before the UI starts, bracketed by two startup events,
            // and its path is stored on GameController.
            GameController.Instance.UserBackupZipPath = StandardCloudBackupManager.ZipBackup();
            Mvx.Resolve<StatisticsService>().LogEvent("Startup", "{\"Event\":\"UI_Start\"}");
            
            var appStart = Mvx.Resolve<IMvxAppStart>();
			Debug.Log("Should start the UI!!!");
            // Runs the registered app start, which App sets to StartViewModel.
            appStart.Start();
            
            Mvx.Resolve<StatisticsService>().LogApplicationLaunched();
        }
        catch (System.Exception ex) {
			// Logs a fixed marker first and then the actual exception.
			Debug.LogException(new System.Exception("Startup Error"));
            Debug.LogException(ex);
        }
    }
    
	/// <summary>
	/// Unity may call this on worker threads, so the lock keeps concurrent errors from interleaving
	/// their file rewrites. Only errors and exceptions are written. Each is preceded by a rule of
	/// 50 '=' characters and followed by the condition, the stack captured here by
	/// StackTraceUtility, and an end marker.
	/// </summary>
	public void HandleLog(string condition, string stackTrace, LogType type) {
		lock (this.LogObject) {
			string newStackTrace = StackTraceUtility.ExtractStackTrace ();
			if(type == LogType.Exception || type == LogType.Error){
				string lineBreak = "\n\n";
	            for (int i = 0; i < 50; i++)
	            {
	                lineBreak += "=";
	                if (i == 49)
	                    lineBreak += "\n";
	            }
                AppDelegate.DebugLog.LogToTransactionFile(lineBreak + string.Join(",", new string[]{
                    type.ToString()
					,string.Format("{0}\n{1}",condition,newStackTrace) + "\n======end=====\n\n"
				}),true);

	        }
	    }
	}
    
	protected override void OnApplicationQuit()
	{
	    // Publishes a pause first. Then, only if setup completed, it saves and closes preferences,
	    // closes database connections, resets request caches and bundle updating, and clears all
	    // singletons last.
	    base.OnApplicationQuit();
	    this.OnPause();
	    
	    if (this.setup == null || this.setup.State != MvxSetup.MvxSetupState.Initialized) {
	        return;
	    }
	    
		if(Preferences.Instance != null) {
			Preferences.Instance.Save();
			Preferences.Instance.Close();
		}
	    
        BundleInfoDB.Instance.CloseConnection();
	    
		ISQLiteDatabaseManager databaseManager;
		// Disconnects only when a manager is registered and still connected.
		if(Mvx.TryResolve<ISQLiteDatabaseManager>(out databaseManager) == true && databaseManager.IsConnected == true) {
			databaseManager.Disconnect();
		}
        
        OmgCrossPromoService.DetachSelbeTiaDB();
		DataModelRequest.ResetCache();
		HttpRequestControl.Reset();
		HttpRequest.Reset();
		BundleUpdateService<ParallelBundleUpdateService>.Reset();
	    
	    // 在应用程序退出时,清空所有单例,确保之后热更新是可以重新创建新的单例
        MvxSingleton.ClearAllSingletons (); 
	}    
	
	/// <summary>
	/// Network reachability is refreshed on both pause and resume. On resume with any connection,
	/// HttpRequest is notified before the resume handling runs.
	/// </summary>
	protected override void OnApplicationPause(bool isPaused) {
	    try {
	        EvdaFenCrashReporter.StaticLogBreadCrumbs("AppOnPause:" + isPaused);
	        base.OnApplicationPause(isPaused);
	        if (isPaused) {
				NetworkReachability newNetwork = Application.internetReachability;
				NetworkStatus.NetworkReachability = (NetworkStatus.AdapterConnectivity)newNetwork;
	            this.OnPause();
	        } else {
				NetworkReachability newNetwork = Application.internetReachability;
				NetworkStatus.NetworkReachability = (NetworkStatus.AdapterConnectivity)newNetwork;
				if(newNetwork != NetworkReachability.NotReachable)
					HttpRequest.ExecuteOnInternetConnectionAvailable();
					
	            this.OnResume();
	        }
	    }
	    catch (Exception) {
	    }
	}
	
	/// <summary>
	/// Does nothing until setup has finished, since the messenger is only resolved after setup.
	/// </summary>
	private void OnPause() {
        if (this.setup == null || this.setup.State != MvxSetup.MvxSetupState.Initialized) {
            return;
        }
		Debug.LogWarning(string.Format("App on Pause <- AppDelegate"));
		EvdaFenCrashReporter.StaticLogBreadCrumbs("OnPause");
		
		if(this.mvxMessenger != null) {
			this.mvxMessenger.Publish(new PauseGameMessage(this));
		}
	}
	
	/// <summary>
	/// Reconnects the database and re-enables the game tick whenever user data is initialized and a
	/// DatabaseManager is registered, even before the setup check. The resume message itself is
	/// published only once setup has finished.
	/// </summary>
	private void OnResume() {
		Debug.LogWarning(string.Format("App on Resume <- AppDelegate"));
		EvdaFenCrashReporter.StaticLogBreadCrumbs("OnResume");
		if(TenjinService.EnableSendEvent == true) {
			TenjinService.Connect();
		}
        
        DatabaseManager databaseManager;
        
        if(GameController.Instance.UserDataService != null && GameController.Instance.UserDataService.IsInited == true && Mvx.TryResolve<DatabaseManager>(out databaseManager) == true) {
			if(databaseManager.IsConnected == false) {
				EvdaFenCrashReporter.StaticLogBreadCrumbs("OnResume:ConnectingDatabase");
				databaseManager.Connect();
				EvdaFenCrashReporter.StaticLogBreadCrumbs("OnResume:ConnectedDatabase");
			}
			EvdaFenCrashReporter.StaticLogBreadCrumbs("OnResume:EnableGameTick");
			GameController.Instance.EnableGameTick(true);
		} else {
			EvdaFenCrashReporter.StaticLogBreadCrumbs("OnResume:NotInitedYet");
		}
		
        if(this.setup == null || this.setup.State != MvxSetup.MvxSetupState.Initialized) {
            return;
        }
		EvdaFenCrashReporter.StaticLogBreadCrumbs("OnResumeDone");
        this.mvxMessenger.Publish(new ResumeGameMessage(this));  
	}

    /// <summary>
    /// Registers each skin's details from ApplicationDetailsSettings, indexed by the enum value,
    /// and skips skins already registered. Unity runs Awake before Start, so every skin is known
    /// before Start picks the current one.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        foreach (var skin in (ApplicationSkin.GetValues(typeof(ApplicationSkin)))) {
            if (!ApplicationDetails.Has(skin)) {
                ApplicationDetails.Add(skin, this.ApplicationDetailsSettings[(int)skin]);
            }
        }       

    }
    
    /// <summary>
    /// Cancels pending notifications through the tagged NotificationController and then calls
    /// Application.Quit.
    /// </summary>
    private void OnRestartGame(RestartGameMessage message) {
        NotificationController notificationController = GameObject.FindGameObjectWithTag("NotificationController").GetComponent<NotificationController>();
        if (notificationController != null) {
            notificationController.CancelNotifications();
        }
        
        UnityEngine.Application.Quit();
    }


}
