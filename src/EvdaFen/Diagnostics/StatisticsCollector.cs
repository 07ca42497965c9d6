/*
 * Gathers device, screen and application details from Unity's SystemInfo and Screen and from the
 * supplied ApplicationDetails, and sends them with analytics calls to a statistics web service as
 * request conditions. Most send paths build their common fields in getDefaultParameter, which
 * merges caller parameters, the advertising id and the country code into a JSON parm_string, then
 * commit an EvdaFenStatWebService action at a chosen priority. LogApplicationLaunched sends the
 * full hardware profile, and its response handler starts the session, stores the first version and
 * install date, calls the caller back and then logs the session. A static field tracks the most
 * recently constructed collector. TimeoutDetector wraps a System.Timers.Timer that counts and
 * prints each elapse until it is stopped or disposed.
 */
using System;
using UnityEngine;
using System.Collections;
using EvdaFen.Diagnostics.WebService;
using System.Collections.Generic;
using Amib.Threading;
    using EvdaFen.Net.Datamodel;



namespace EvdaFen.Diagnostics
{
    /// <summary>
    /// Collects statistics for later sending to a log service
    /// </summary>
    public class StatisticsCollector : IEventLoggable , IStatisticsCollectable
    {
    		/// Hardware information related to the initialisation of the class
    	string _deviceUniqueId = null;
    	/// <summary>
    	/// These string fields are filled in the constructor and act as caches; each matching
    	/// property reads SystemInfo again whenever its field is null or empty.
    	/// </summary>
    	string _deviceName = null;
    	string _deviceModel = null;
    	string _graphicsDeviceName = null;
    	string _processorType = null;
    	string _operatingSystem = null;
    	  
        /// <summary>
        /// Collector priority in StatisticsCollectingService
        /// </summary>
    	public int StatisticsPriority = 2;
			/// Hardware information shared
		int _graphicsMemorySize = -1;
    	/// <summary>
    	/// -1 marks an integer cache as unread; the matching property queries Unity again while the
    	/// value is still -1, so a device that reports -1 is queried on every read.
    	/// </summary>
    	int _processorCount = -1;
    	int _systemMemorySize = -1;
    	int _screenWidth = -1;
    	int _screenHeight = -1;
        
        /// <summary>
        /// The mac address.
        /// </summary>
        public string MacAddress=string.Empty;
        /// <summary>
        /// Sent as the openudid field in session, launch and default parameters; nothing in this
        /// class assigns it, so it stays empty unless set from outside.
        /// </summary>
        public string OpenudId=string.Empty;
       
        /// <summary>
        /// A/B test name
        /// </summary>
        public string ABTestName="ABTest";

        /// <summary>
        /// A/B test group.
        /// </summary>
        public string ABTestGroup="A";

        /// <summary>
        /// Starts as "Unknown" and is replaced by GetGeoLocation on a pool thread; it is sent as
        /// client_country in every default parameter set.
        /// </summary>
        public string CountryCode = "Unknown";
    	#region Application details
    	// this overrided/setup by unity app
    	string _appName = string.Empty;
    	/// <summary>
    	/// Overrides the application version only once a non-empty value has been assigned through
    	/// VersionNumbers.
    	/// </summary>
    	string _VersionNumber=string.Empty;
    	string _GoogleAdvertiserID=string.Empty;
    	
    	string _IosAdvertisingIdentifier = string.Empty;
    	  /// <summary>
    	  /// Guards _GoogleAdvertiserID, which the constructor writes and request-building code
    	  /// reads.
    	  /// </summary>
    	  object GAIDLock = new object();
        /// <summary>
        /// Stops the network session first; a new one starts only when a LogApplicationLaunched
        /// reply carries a session_id. The constructor also records itself as the static instance,
        /// so the last collector built wins.
        /// </summary>
        public StatisticsCollector(ApplicationDetails applicationDetails)
        {
            ApplicationDetails = applicationDetails;
            
            Net.Service.Session.Stop();

            _instance = this;

            // Reads every hardware value once up front, so the properties below normally return
            // cached fields.
            _deviceUniqueId = SystemInfo.DeviceUniqueIdentifier;
            _deviceName = SystemInfo.DeviceName;
            _deviceModel = SystemInfo.DeviceModel;
            _graphicsDeviceName = SystemInfo.GraphicsDeviceName;
            _graphicsMemorySize = SystemInfo.GraphicsMemorySize;
            _processorCount = SystemInfo.ProcessorCount;
            _processorType = SystemInfo.ProcessorType;
            _systemMemorySize = SystemInfo.SystemMemorySize;
            _operatingSystem = SystemInfo.OperatingSystem;
            _screenWidth = Screen.width;
            _screenHeight = Screen.height;
            // Runs synchronously; its return value is ignored because the method stores the id
            // through the GoogleAdvertiserID setter.
            GetGoogleAdvertisingID ();
        }
        /// <summary>
        /// Set only by the constructor; AppName, VersionName and VersionNumbers read it, so a null
        /// argument surfaces as a NullReferenceException on their first use.
        /// </summary>
        public ApplicationDetails ApplicationDetails
        {
        		get;
				private set;
        }
        public string DeviceUniqueId
        {
            get
            {
                if (String.IsNullOrEmpty(_deviceUniqueId))
                {
                    _deviceUniqueId = SystemInfo.DeviceUniqueIdentifier;
                }
                return _deviceUniqueId;
            }
        }

        public string DeviceName
        {
            get
            {
                if (String.IsNullOrEmpty(_deviceName))
                {
                    _deviceName = SystemInfo.DeviceName;
                }
                return _deviceName;
            }
        }

        public string DeviceModel
        {
            get
            {
                if (String.IsNullOrEmpty(_deviceModel))
                {
                    _deviceModel = SystemInfo.DeviceModel;    
                }
                return _deviceModel;
            }
        }

        public string GraphicsDeviceName
        {
            get
            {
                if (String.IsNullOrEmpty(_graphicsDeviceName))
                {
                    _graphicsDeviceName = SystemInfo.GraphicsDeviceName;
                }
                return _graphicsDeviceName;
            }
        }

        public int GraphicsMemorySize
        {
            get
            {
                if (_graphicsMemorySize == -1)
                {
                    _graphicsMemorySize = SystemInfo.GraphicsMemorySize;
                }
                return _graphicsMemorySize;
            }
        }

        public int ProcessorCount
        {
            get
            {
                if (_processorCount == -1)
                {
                    _processorCount = SystemInfo.ProcessorCount;
                }
                return _processorCount;
            }
        }

        public string ProcessorType
        {
            get
            {
                if (String.IsNullOrEmpty(_processorType))
                {
                    _processorType = SystemInfo.ProcessorType;
                }
                return _processorType;
            }
        }

        public int SystemMemorySize
        {
            get
            {
                if (_systemMemorySize == -1)
                {
                    _systemMemorySize = SystemInfo.SystemMemorySize;
                }
                return _systemMemorySize;
            }
        }

        public string OperatingSystem
        {
            get
            {
                if (String.IsNullOrEmpty(_operatingSystem))
                {
                    _operatingSystem = SystemInfo.OperatingSystem;    
                }
                return _operatingSystem;
            }
        }

        /// <summary>
        /// Screen.width is cached at construction, so a later rotation or resize is not reflected;
        /// only a value of -1 triggers a re-read.
        /// </summary>
        public int ScreenWidth
        {
            get
            {
                if (_screenWidth == -1)
                {
                    _screenWidth = Screen.width;
                }
                return _screenWidth;
            }
        }

        public int ScreenHeight
        {
            get
            {
                if (_screenHeight == -1)
                {
                    _screenHeight = Screen.height;
                }
                return _screenHeight;
            }
        }
        /// <summary>
        /// Not cached: reads the network session on each access, so it changes as soon as a launch
        /// reply starts a session.
        /// </summary>
        public string SessionId
        {
        		get{
        				return Net.Service.Session.SessionId;
        		}
        }
        /// <summary>
        /// Dots in the application name become underscores and the result is cached; for example
        /// "a.b.c" is sent as "a_b_c".
        /// </summary>
        public string AppName
        {
            get
            {
                if (string.IsNullOrEmpty(_appName))
                {
                    _appName =ApplicationDetails.ApplicationName.Replace(".","_");
                }
                return _appName;
            }

        }
        public string Platform
        {
        		get{ string plaform=string.Empty;
        			plaform="android";
        			return plaform;
        		}
        }
        public string VersionName
        {
            get
            {
                return ApplicationDetails.ApplicationFullName;
            }
        }
        /// <summary>
        /// Falls back to ApplicationDetails.ApplicationVersion on every read until a non-empty
        /// value is assigned; assigning null or empty restores the fallback.
        /// </summary>
        public string VersionNumbers
        {
            get
            {
                if (String.IsNullOrEmpty(_VersionNumber))
                {
                    return ApplicationDetails.ApplicationVersion;
                }
                return _VersionNumber;
            }
            set{ _VersionNumber=value;}
        }

        /// <summary>
        /// Both accessors take GAIDLock, so a read never overlaps the write done from
        /// GetGoogleAdvertisingID.
        /// </summary>
        public string GoogleAdvertiserID
        {
            get{
                lock(GAIDLock)
                {
                if(String.IsNullOrEmpty(_GoogleAdvertiserID))
                {
                    }
                    return _GoogleAdvertiserID;
                }
            }
            set{
                lock(GAIDLock)
                {
                    Debug.Log("Setting GAID:"+value);
                _GoogleAdvertiserID=value;}
            }
        }
        
          #endregion
        #region Thread methods
        SmartThreadPool _stp;
        /// <summary>
        /// Built lazily on first use; all later work items share this one pool.
        /// </summary>
        SmartThreadPool STP
        {
            get
            {
                if (_stp == null)
                {
                    // Pool settings: at most four lowest-priority workers, at least one, and idle
                    // threads released after 10*1000 = 10000 ms.
                    var startInfo = new STPStartInfo();
                    startInfo.IdleTimeout = 10*1000;
                    startInfo.MaxWorkerThreads = 4;
                    startInfo.MinWorkerThreads = 1;
                    startInfo.ThreadPriority = System.Threading.ThreadPriority.Lowest;
                    _stp = new SmartThreadPool(startInfo);
                    // Hands exceptions reported by the pool to Unity's log.
                    _stp.ExceptionDelegate += Debug.LogException;
                }
                return _stp;
            }
        }
    #endregion
        

        public void SetIosAdvertisingIdentifier()
        {
        }
		/// <summary>
		/// Returns at once. The request runs on a pool worker, which waits for the HTTP request to
		/// finish and then updates CountryCode and the stored preference.
		/// </summary>
		public  void  GetGeoLocation()
		{
                Debug.Log("Getting geo location");
				var workItem = STP.QueueWorkItem(() =>
				{
					
					
					string url = "http://images.example/images/download/tex/synth/synth02.jpg";
					long contentLength = 0;
		            long elapsedTime = 0;
			

					System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
					sw.Start();
		            url="http://ugc.example/contest_acp/20723/user_1035_.jpg";

		                url="http://fractals.example/fractals/08/Fireworks.jpg";
					
					
                    url=EvdaFen.Net.HttpRequest.ServerUrl + "geo/json";


                        

					Http.Request request = null;
		            request = new Http.Request("GET", url);
				
		            try
		            {
		    
		                // A failure to send is only logged; the wait loop below still polls
		                // isDone.
		                request.Send();
		            }
		            catch (Exception e)
		            {
		                Debug.LogException(e);
		            }
		            
		            // Polls every millisecond; this blocks the pool worker, not the caller of
		            // GetGeoLocation.
		            while (!request.isDone)
		            {
		                System.Threading.Thread.Sleep(1);
		            }
				
		            sw.Stop();
	

	
		            // An empty error means success; the body is then parsed as JSON, and only a
		            // top-level object (a Hashtable) is used.
		            if (string.IsNullOrEmpty(request.error))
		            {
						//Parse json
		                EvdaFenCrashReporter.StaticLogBreadCrumbs("Response:" + request.text);
		                
		                try
		                {
							var o = fastJSON.JSON.Parse(request.text);
							
						
							if (o is Hashtable)
							{
								Hashtable h = (Hashtable)o;
								
								// A missing countryCode key makes ToString throw on null; the
								// catch below logs that and leaves CountryCode unchanged.
								CountryCode=h["countryCode"].ToString();
								// Persists the country in preferences under
								// UserConfigKey.CountryCode.
								EvdaFen.IO.Preferences.Instance.SetString(UserConfigKey.CountryCode, CountryCode);
							}
		                }
		                catch (Exception e)
		                {
                            EvdaFenCrashReporter.StaticLogBreadCrumbs("get geo location have exception ");
                            Debug.LogException (e);   
		                }
		                
		            }
		            else
		            {
		                Debug.Log("Error happened:" + request.error);
                        EvdaFenCrashReporter.StaticLogBreadCrumbs("get geo location have error ");
                        Debug.LogException(new Exception(request.error));
		            }
				});

		}


        /// <summary>
        /// Written by every constructor call, so Instance returns the most recently constructed
        /// collector.
        /// </summary>
        static StatisticsCollector _instance;
        [Obsolete("No longer a singleton pattern")]
        public static StatisticsCollector Instance
        {
            // Throws InvalidOperationException until a collector has been constructed.
            get
            {
                if (_instance == null)
                {
                    throw new InvalidOperationException("StatisticsCollector is not instantiated");
                }
                return _instance;
            }

            private set
            {
                _instance = value;
            }
        }

        /// <summary>
        /// Sends identification fields only, at High priority, and ignores the reply. The launch
        /// reply handler also calls it, after the session has started.
        /// </summary>
        public void LogSession()
        {
            EvdaFenStatWebService requestClient = new EvdaFenStatWebService();
            var dm=new global::EvdaFen.Net.Datamodel.DataModel.Conditions();
            dm.Add("app",AppName);
            dm.Add("platform", Platform);
            dm.Add("device_unique_id", DeviceUniqueId);
            dm.Add("openudid", OpenudId);
            dm.Add("version_name", VersionName);
            dm.Add("version_numbers", VersionNumbers);
            global::EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler callback = (jsonResponse, dataModelRequest) => { };
            requestClient.ActionMakeSession(dm,callback).Priority (global::EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.High).Commit ();

        }
        #region IStatisticsCollectable
        public bool IsThreadable{ get { return true; }}
        /// <summary>
        /// Log an event
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        public void LogEvent(string eventName)
        {
                // Passes an empty dictionary; getDefaultParameter then adds gaid and
                // client_country to it.
                Dictionary<string, object> parm = new Dictionary<string, object>();
                LogEvent(eventName, parm);
        }
        /// <summary>
        /// Log an event
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        public void LogEvent(string eventName, Dictionary<string, object> parm)
        {
                // Defaults to a non-persistent request.
                LogEvent(eventName, parm, false);
        }
        public void LogEvent (string eventName, string jsonString)
        {
            // A parse result that is not a Hashtable leaves the parameter copy empty, so only the
            // default fields are sent.
            var jsonData = fastJSON.JSON.Parse(jsonString) as Hashtable;
            var cp = new Dictionary<string, object>();

            if (jsonData != null)
            {
                foreach (DictionaryEntry parm in jsonData)
                {
                    // Copying into a Dictionary lets the entries take the same getDefaultParameter
                    // path as the dictionary overload.
                    cp.Add(parm.Key as string, parm.Value);
                }
            }
            // eventName goes only into getDefaultParameter's debug argument; the event name
            // reaches the server through event_type.
            var conditions = getDefaultParameter(cp,eventName);
            // Caller data is nested inside parm_string, so event_type sits beside the fixed
            // identity fields.
            conditions.Add("event_type",eventName);

            EvdaFenStatWebService requestClient = new EvdaFenStatWebService();
            global::EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler callback=  (jsonResponse, dataModelRequest) =>
            { 
            };
           
            bool persistent=false;
            if(persistent)
            requestClient.ActionAddEvent(conditions,callback).Persistent(null).Priority (global::EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.HitchHiker).Commit ();
            else
            requestClient.ActionAddEvent(conditions,callback).Priority (global::EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.HitchHiker).Commit ();

            
        }
        /// <summary>
        /// Both branches commit at HitchHiker priority and differ only in the Persistent(null)
        /// call.
        /// </summary>
        public void LogEvent(string eventName, Dictionary<string, object> parm, bool persistent)
        {
           if(!EvdaFen.Threading.ThreadService.IsMainThread){
           
           }  
            // The caller's dictionary gains gaid and client_country keys here. A dictionary that
            // already holds either key makes Add throw; getDefaultParameter logs that and returns
            // without parm_string.
            var  conditions = getDefaultParameter(parm,eventName);
            conditions.Add("event_type",eventName);
            EvdaFenStatWebService requestClient = new EvdaFenStatWebService();
            global::EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler callback=  (jsonResponse, dataModelRequest) =>
            {
            };
            if(persistent)
            requestClient.ActionAddEvent(conditions,callback).Persistent(null).Priority (global::EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.HitchHiker).Commit ();
            else
            requestClient.ActionAddEvent(conditions,callback).Priority (global::EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.HitchHiker).Commit ();
            
        }
        /// <summary>
        /// Copies the parameters into a Hashtable and appends bundle_id, version_numbers and
        /// client_first_install_date; a caller key equal to any of these makes Hashtable.Add throw
        /// ArgumentException. For example {"level":5} becomes an object with those three extra
        /// fields.
        /// </summary>
        string getJsonString(Dictionary<string, object> param)
        {
            Hashtable ht = new Hashtable();
            if (param != null)
            {
                foreach (var kp in param)
                {
                    ht.Add(kp.Key, kp.Value);
                }
            }
            ht.Add("bundle_id", ApplicationDetails.ApplicationName);
            ht.Add("version_numbers", VersionNumbers);
            ht.Add("client_first_install_date",GetAppInstallDate());
            return MiniJsonExtensions.toJson(ht);
        }
     
        /// <summary>
        /// Sends the full hardware profile plus the serialized parameters at High priority;
        /// everything that depends on the server's reply happens in the handler d.
        /// </summary>
        public void LogApplicationLaunched(Dictionary<string, object> param = null, Action<string, bool> callback = null)
        {
            EvdaFenStatWebService requestClient = new EvdaFenStatWebService();
            var dm=new global::EvdaFen.Net.Datamodel.DataModel.Conditions();
            dm.Add("app",AppName);
            dm.Add("platform", Platform);
            dm.Add("session_id", Net.Service.Session.SessionId);
            dm.Add("device_unique_id", DeviceUniqueId);
            dm.Add("device_model", DeviceModel);
            dm.Add("device_name", DeviceName);
            dm.Add("graphics_device_name", GraphicsDeviceName);
            dm.Add("graphics_memory_size", GraphicsMemorySize);
            dm.Add("operating_system", OperatingSystem);
            dm.Add("processor_count", ProcessorCount);
            dm.Add("processor_type", ProcessorType);
            dm.Add("system_memory_size", SystemMemorySize);
            dm.Add("screen_width", ScreenWidth);
            dm.Add("screen_height", ScreenHeight);
            dm.Add("version", VersionNumbers);
            dm.Add("openudid", OpenudId);
            dm.Add("macaddress", MacAddress);
            // A null param becomes an empty dictionary, so parm_string still carries bundle_id,
            // version_numbers and the install date.
            if (param == null) param = new Dictionary<string, object>();
            // A serialization failure is logged, and the login is still sent, only without
            // parm_string.
            try
            {
                dm.Add("parm_string",getJsonString(param));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            global::EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler d=(jsonResponse, dataModelRequest) =>
            {
                bool newDevice=false;
                // The reply is read as a Hashtable; device, session_id and is_new_device are each
                // optional.
                Hashtable json= jsonResponse.GetJsonData();
                string deviceUniqueId=string.Empty;
                if(json.ContainsKey("device"))
                {
                    deviceUniqueId=json["device"] as string;
                }
                if(json.ContainsKey("session_id"))
                {
                    string sessionid=json["session_id"] as string;
                    // Starting the session here gives later events their session_id; events built
                    // before the reply carry whatever SessionId held then.
                    Net.Service.Session.Start(sessionid);


                }
                if(json.ContainsKey("is_new_device"))
                {
                    string v= json["is_new_device"] as string;
                    // Only the string "1" counts as a new device; "0", an empty value or a
                    // non-string value (cast to null) all yield false.
                    newDevice=string.IsNullOrEmpty(v)?false:v.Equals("1");//server returns 0/1
                }
                //Saving start version
                SaveStartVersion(VersionNumbers);
                SaveAppInstallDate();
                // The caller hears back only after the first-run data is stored, with an empty id
                // when the reply had no device.
                if(callback!=null) callback.Invoke(deviceUniqueId, newDevice);
                // LogSession runs from this handler, after Session.Start, so it follows the login
                // reply.
                LogSession();
                
            };
            requestClient.ActionLogin(dm,d).Priority (global::EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.High).Commit ();

           
        }
        /// <summary>
        /// Static caches shared by all instances; the consts are the preference keys behind them.
        /// </summary>
        static string _StartVersion = string.Empty;
        const string FIRST_VERSION="first_version";
        static string _AppInstallDate = string.Empty;
        const string FIRST_DATE="first_install_date";
        /// <summary>
        /// Reads the stored first version once it is non-empty; while the stored value is empty it
        /// is read again on each call.
        /// </summary>
        protected static string GetStartVersion(){
            if(string.IsNullOrEmpty(_StartVersion))
            {
                _StartVersion=EvdaFen.IO.Preferences.Instance.GetString(FIRST_VERSION);
            }
            return _StartVersion;
        }
        /// <summary>
        /// Stores the version only when none is stored yet, so the first version ever launched is
        /// kept. For example, launching 1.0 and then 1.1 leaves 1.0 stored.
        /// </summary>
        protected static void  SaveStartVersion(string version)
        {
            string s=GetStartVersion();
            if (string.IsNullOrEmpty(s))
            {
                EvdaFen.IO.Preferences.Instance.SetString(FIRST_VERSION, version);
                EvdaFen.IO.Preferences.Instance.Save();
                _StartVersion=version;
            }

        }
        /// <summary>
        /// Read from preferences under FIRST_DATE and cached in the static field once non-empty.
        /// </summary>
        protected static string GetAppInstallDate()
        {
            if (string.IsNullOrEmpty(_AppInstallDate))
            {
                if(EvdaFen.IO.Preferences.Instance == null)
                    return "3/1/2018";
                _AppInstallDate = EvdaFen.IO.Preferences.Instance.GetString(FIRST_DATE);
                
            }
            return _AppInstallDate;
        }
        /// <summary>
        /// Writes the current local date in yyyy-MM-dd form, only when no install date is stored.
        /// </summary>
        protected static void SaveAppInstallDate()
        {
            string s = GetAppInstallDate();
            if (string.IsNullOrEmpty(s))
            {
                EvdaFen.IO.Preferences.Instance.SetString(FIRST_DATE, string.Format("{0:yyyy-MM-dd}", DateTime.Now));
                EvdaFen.IO.Preferences.Instance.Save();
                _AppInstallDate = s;
            }
        }

       
        /// <summary>
        /// No event_type is added here; the level travels as its own condition beside the defaults,
        /// sent at Medium priority.
        /// </summary>
        public void LogLevelUp(int level, Dictionary<string, object> param = null)
        {
            var requestClient = new EvdaFenStatWebService();

            var conditions = getDefaultParameter(param);
            conditions.Add("level", level);

            global::EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler callback= (jsonResponse, dataModelRequest) =>
            {
            };
            requestClient.ActionLevelUp(conditions,callback).Priority (global::EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.Medium).Commit ();

            
        }
        /// <summary>
        /// Builds the identity fields and the JSON parm_string shared by events, level-ups and
        /// purchases. step counts the stages completed so a failure can be located: one per field,
        /// plus 10 when the caller supplied a dictionary. For example, a throw while adding gaid to
        /// a caller dictionary reports Step:15 (5 fields + 10); with a null param it reports
        /// Step:5.
        /// </summary>
        Net.Datamodel.DataModel.Conditions getDefaultParameter(Dictionary<string, object> param,string debug="")
        {
            Net.Datamodel.DataModel.Conditions requestClient  = new Net.Datamodel.DataModel.Conditions();
            int step = 0;
            try
            {
                requestClient.Add("app", AppName);
                step++;
                requestClient.Add("platform", Platform);
                step++;
                requestClient.Add("session_id", Net.Service.Session.SessionId);
                step++;
                requestClient.Add("device_unique_id", DeviceUniqueId);
                step++;
                requestClient.Add("openudid", OpenudId);
                step++;

                // A null param is replaced by a fresh dictionary; a non-null one is modified in
                // place.
                if (param == null)
                {
                    param = new Dictionary<string, object>();
                }
                else
                {
                    step += 10;
                }


                
                var gAID = GoogleAdvertiserID;
                param.Add("gaid", gAID);
                step++;

                param.Add("client_country", CountryCode);
                step++;


                requestClient.Add("parm_string", getJsonString(param));
                step++;


            }
            catch(Exception ex)
            {
                // Any failure is logged and swallowed; the partly filled conditions are still
                // returned, so the request goes out without the later fields.
                var Lastex = new Exception("Special:"+ex.Message+":Step:"+step);
                Debug.LogException(Lastex);


            }

            return requestClient;
        }
        /// <summary>
        /// Purchase details are added beside the defaults, and param goes into parm_string. The
        /// enums are sent as their integer values, so reordering IapState or IapType changes what
        /// the server receives.
        /// </summary>
        public void LogIAP(string sku, IapState state, IapType type, Dictionary<string, object> param = null, string receipt = "", bool isUsingLocalCurrency = false)
        {
            var requestClient = new EvdaFenStatWebService();
            
            var result = getDefaultParameter(param);
            result.Add("sku", sku);
            result.Add("iapStatus", (int)state);
            result.Add("receipt", receipt);
            result.Add("iapType", (int)type);
            global::EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler callback=  (jsonResponse, dataModelRequest) =>
            {
            };
            requestClient.ActionIAP(result,callback).Priority (global::EvdaFen.Net.Datamodel.DataModelRequest.RequestPriority.Medium).Commit ();
            
            
            
           
        }
        #endregion
        /// <summary>
        /// The constructor already records the new object as the instance; this method only returns
        /// it.
        /// </summary>
        [Obsolete("No longer a singleton pattern")]
        public static StatisticsCollector Instantiate(ApplicationDetails applicationDetails)
        {
            _instance = new StatisticsCollector(applicationDetails);
            return _instance;
        }

        /// <summary>
        /// Asks the Android advertising id client through AndroidJavaClass; when limit-ad-tracking
        /// is on, the stored id is set to empty. Any exception, for example when a Java class
        /// cannot be found, is swallowed and leaves the previous value.
        /// </summary>
        protected string GetGoogleAdvertisingID()
        {


            try
            {
                AndroidJavaClass UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
                AndroidJavaClass up = new AndroidJavaClass ("com.google.android.gms.ads.identifier.AdvertisingIdClient");
                AndroidJavaObject info = up.CallStatic<AndroidJavaObject> ("getAdvertisingIdInfo", currentActivity);
                if(info.Call<bool>("isLimitAdTrackingEnabled") == false)
                {
                    this.GoogleAdvertiserID = info.Call<string>("getId").ToString();
                }
                else
                {
                    this.GoogleAdvertiserID = string.Empty;
                }
                Debug.Log("The advertising ID:" +this.GoogleAdvertiserID);
            }
            catch(Exception)
            {
                //error happend while getting GAID
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Timeout detector.
    /// </summary>
	public class TimeoutDetector:IDisposable
    {
        /// <summary>
        /// Guards Dispose, so the timer is stopped and disposed only once.
        /// </summary>
        bool Disposed;
        /// <summary>
        /// Forces the enable.
        /// </summary>
        bool ForceEnable;

        /// <summary>
        /// Eventname and Context only label the console lines written on each elapse.
        /// </summary>
        string Eventname=string.Empty;
        string Context=string.Empty;
        System.Timers.Timer TimeoutTimer;
        System.Diagnostics.Stopwatch Stopwatch;
        /// <summary>
        /// Number of elapses since creation or the last Reset.
        /// </summary>
        int Counter;
        bool repeat;

        /// <summary>
        /// The timer starts only when ForceEnable is true; otherwise it is created stopped and no
        /// elapse fires. With repeat false, AutoReset is off and it fires once. For example,
        /// Start("x") uses 100 ms and ForceEnable false, so it never fires.
        /// </summary>
        TimeoutDetector(string eventname,string context, int timeout, bool repeat, System.Timers.ElapsedEventHandler Handler, bool ForceEnable)
        {
            this.Eventname = eventname;
            this.TimeoutTimer = new System.Timers.Timer();
            Counter = 0;
            this.repeat = repeat;
            Context = context;
            Stopwatch = new System.Diagnostics.Stopwatch();
            Stopwatch.Reset();
            // The value is in milliseconds; System.Timers.Timer rejects zero or negative values
            // with ArgumentException.
            TimeoutTimer.Interval = timeout;//Interval for time out
            TimeoutTimer.AutoReset = repeat;//When on the OnTimedEvent event will be raised... again and again.. 
            TimeoutTimer.Elapsed += TimeoutTimer_Elapsed;// This is OnTimedEvent , It will be raised when interval will be complete...
            // The optional handler runs after the built-in counting handler, in subscription
            // order, on a thread-pool thread.
            if(Handler!=null)TimeoutTimer.Elapsed += Handler;// This optional handler will performed when interval will be complete...
            if (ForceEnable)
            {
                this.ForceEnable = ForceEnable;
                if(!TimeoutTimer.Enabled)
                    TimeoutTimer.Start();
            }
            Stopwatch.Start();
        }

        static void SendEvent(string EventName, Dictionary<string, object> EventParms)
        {
            EvdaFenCrashReporter.StaticSendEvent(EventName, EventParms);
        }
         public void Dispose()
         {
             // Later calls return at once.
             if (Disposed)
                 return;
             Disposed = true;
             this.TimeoutTimer.Stop();
             System.Threading.Thread.EndCriticalRegion();
             this.TimeoutTimer.Dispose();
         }
        /// <summary>
        /// Start calls Thread.BeginCriticalRegion and Dispose calls Thread.EndCriticalRegion, each
        /// on whatever thread calls it, so the two should be paired on one thread.
        /// </summary>
        public static TimeoutDetector Start(string eventname, int timeoutms = 100, bool repeat = false, System.Timers.ElapsedEventHandler Handler = null, bool ForceEnable = false)
        {
            System.Threading.Thread.BeginCriticalRegion();
            var td=new TimeoutDetector(eventname, string.Empty, timeoutms, repeat, Handler, ForceEnable);
            return td;
        }

        /// <summary>
        /// Same as the other overload, but with a context string that is printed on each elapse.
        /// </summary>
        public static TimeoutDetector Start(string eventname, string context, int timeoutms = 100, bool repeat = false, System.Timers.ElapsedEventHandler Handler = null, bool ForceEnable = false)
        {
            System.Threading.Thread.BeginCriticalRegion();
            var td=  new TimeoutDetector(eventname, context, timeoutms, repeat, Handler, ForceEnable);
            return td;
        }

        /// <summary>
        /// Zeroes the counter and stops the timer; it restarts only when ForceEnable was set, and
        /// restarting begins a fresh interval.
        /// </summary>
        public void Reset()
        {
            Counter = 0;
            this.TimeoutTimer.Stop();
            if(this.ForceEnable)
            {
                if(!this.TimeoutTimer.Enabled)
                    this.TimeoutTimer.Start();
            }
        }

        /// <summary>
        /// Stops without disposing; Reset with ForceEnable can start it again.
        /// </summary>
        public void Stop()
        {
            this.TimeoutTimer.Stop();
        }

        /// <summary>
        /// Writes two console lines per elapse; on the second elapse of "load", for example, both
        /// lines begin "load[2]:".
        /// </summary>
        void TimeoutTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Counter++;
            Console.WriteLine(Eventname + "[" + Counter + "]:The Elapsed event was raised at {0:HH:mm:ss.fff}", e.SignalTime);
            Console.WriteLine(Eventname + "[" + Counter + "]:Context:" + Context);
        }
    }
}
