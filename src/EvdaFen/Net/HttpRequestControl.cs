/*
 * Routes batched JSON requests to HTTP. AddRequest reads the first header's "dataModel" parameter,
 * swaps the placeholder API host for a service-specific one, raises the connection count and
 * queues Execute on the matching named thread pool, falling back to "Default". Execute builds an
 * HttpRequest that carries the cookie string captured when the instance was built, and wires its
 * completion, failure and progress events back to the JsonRequest. OnCompleted and OnError pass
 * the result on and lower the count again. Instances are kept per name in a static dictionary,
 * which Reset empties.
 */
using EvdaFen.Net.Protocol;
using Amib.Threading;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Collections;
using UnityEngine;

namespace EvdaFen.Net {
	public class HttpRequestControl {
		public static int MaxRequestThreads = 8;
		public static float RetryDelay = 3f;
		/// <summary>
		/// Copied onto every HttpRequest in Execute, together with RetryDelay.
		/// </summary>
		public static int MaxRetries = 0;

		/// <summary>
		/// Global and per-instance connection limits; in InternalCall a value of -1 means no limit.
		/// </summary>
		private static int globalMaxConnections = 1;
		private static int GlobalConnectionCount = 0;
		public static int DefaultInstanceMaxConnections = 1;

		//Queue for JSON Request messages
		private SmartThreadPool RequestThreadPool;
		private Dictionary<string, RequestControlQueue> NamedQueues = new Dictionary<string, RequestControlQueue>();
		private object _QueueLock = new object ();
		private PriorityQueue<JsonRequest> requests = new PriorityQueue<JsonRequest>();
		

		private int counter;
		private string httpUserAgent;
		private int connectionCount;

		public int MaxConnections = DefaultInstanceMaxConnections;
		
		private static Dictionary< string, HttpRequestControl > instances = new Dictionary<string, HttpRequestControl>();

		private string CookieMonster = String.Empty;
		//Because it eats your request and adds it to its list of cookies!

		public List<Thread> ThreadList = new List<Thread>();
		public static bool Resetting = false;

		/// <summary>
		/// GetOrCreate builds an instance the first time a name is asked for. The constructor sets
		/// up its own pool, a cookie snapshot, the worker threads and three named queues.
		/// </summary>
		public HttpRequestControl() {
			STPStartInfo stp = new STPStartInfo() {
				IdleTimeout = 10000, // Idle timeout in milliseconds
				MaxWorkerThreads = 4, // Maximum number of threads in the pool 
				MinWorkerThreads = 2, // Minimum number of threads in the pool 
				ThreadPriority = System.Threading.ThreadPriority.Normal, // The priority of the worker threads
			};
			RequestThreadPool = new SmartThreadPool(stp);

			// If serializing the cookies throws, CookieMonster stays empty and every request from
			// this instance sends an empty Cookie header.
			try {
				string SSS = HttpCookie.ToSerializedString();

				CookieMonster = SSS;
			} 
			catch (System.Exception ) {
			}

			// This runs before the named queues exist.
			CreateIfNeedThreads();
			NamedQueues.Add("Default", new RequestControlQueue());
			// Statistics requests get a pool of at most one thread, so they run one after another.
			NamedQueues.Add ("EvdaFen_SelbeTia_SelbeTiaStatistics", new RequestControlQueue(0, 1));
			NamedQueues.Add ("Social_Social", new RequestControlQueue());

		}

		public static int GlobalMaxConnections {
			get {
				return globalMaxConnections;
			}

			set {
				globalMaxConnections = value;
				foreach( var instance in instances.Values ) {
					instance.Call();
				}
			}
		}

		public int ConnectionCount {
			get {
				return connectionCount;
			}

			set {
				// Keeps the static total in step by adding only the difference. Moving an instance
				// from 2 to 3 adds 1 to GlobalConnectionCount, and ResetLock moving it from 3 to 0
				// subtracts 3.
				GlobalConnectionCount += (value - connectionCount);
				connectionCount = value;
			}
		}

		public PriorityQueue<JsonRequest> Requests {
			get {
				return requests;
			}
		}

		public string HttpUserAgent {
			get {
				if (httpUserAgent == null) { httpUserAgent = "UnityPlayer"; }
				return httpUserAgent;
			}

			set {
				httpUserAgent = value;
			}
		}
		
		/// <summary>
		/// Starts MaxRequestThreads RequestWorker threads, but only when none are listed yet and
		/// Resetting is false.
		/// </summary>
		public void CreateIfNeedThreads() {
			if (Resetting == true) {
				return;
			}
			if( ThreadList.Count == 0 ) {
				for( int i = 0; i < MaxRequestThreads; ++i )  {
					Thread t = new Thread(RequestWorker);
					t.Name = "Json Worker:" + i;
					t.Start();
					t.IsBackground = true;
					ThreadList.Add(t);
				}
			}
		}

		public bool IsLocked {
			get {
				return ConnectionCount > 0;
			}
		}

		public void ResetLock() {
			ConnectionCount = 0;
		}
		
		/// <summary>
		/// A null request returns at once, without queuing or counting.
		/// </summary>
		public void AddRequest(JsonRequest request) {
			bool AllowRequestsToBeProcessed = true;
			if( request == null ) {
				return;
			}

			string RequestPool = "Default";
			// The batch must hold at least one HeaderRequest, and SendCore only calls this when it
			// does. The first entry alone decides the pool and the host for the whole batch.
			Hashtable firstProtocolData = request.Requests[0].Data;
			if (firstProtocolData != null) {
				Hashtable models = (Hashtable)firstProtocolData["params"];
				if (models != null) {
					try {
						// If "dataModel" is missing, calling ToString on it throws, and the catch
						// leaves RequestPool as "Default" and the URL unchanged.
						RequestPool = models ["dataModel"].ToString ();
						string fullServer = "api.backend.example";
						// For example, "Social_Social" goes to the social host and to its own
						// named queue. "Omg_ContestSystem" goes to the contest host but, having no
						// named queue, runs on "Default". The listed SelbeTia models keep the API
						// host.
						switch (RequestPool) {
						case "EvdaFen_SelbeTia_SelbeTiaStatistics":
						case "EvdaFen_SelbeTia_DeviceLoginStatistics":
							fullServer = "stats.backend.example";
							break;

						case "Omg_ContestSystem":
							fullServer = "contest.backend.example";
							break;

						case "MobileApplication_BundleUpdateService3":
						case "MobileApplication_BundleUpdateService":
							fullServer = "bundleupdate.backend.example";
							break;

						case "Social_Social":
							fullServer = "social.backend.example";
							break;

						case "EvdaFen_UserService_CloudBackupService":
							fullServer = "cloudbackup.backend.example";
							break;

						case "EvdaFen_SelbeTia_CrossPromoQuestSystem":
						case "EvdaFen_SelbeTia_AnnouncementSystem":
						case "EvdaFen_SelbeTia_EventScheduleSystem":
						case "EvdaFen_SelbeTia_SelbeTiaNotification_EventUpdateNotificationManager":
						case "EvdaFen_SelbeTia_SelbeTiaNotification_MakeFriendManager":
						case "EvdaFen_SelbeTia_SelbeTiaAuth":
						case "EvdaFen_SelbeTia_SelbeTiaFriendSystem":
						case "EvdaFen_SelbeTia_SelbeTiaMentorship":
						case "EvdaFen_SelbeTia_SelbeTiaProgressSync":
						case "EvdaFen_SelbeTia_Users":
							break;
						}
						// The Url setter stores this value directly; for the POST batches that
						// SendCore builds, the getter returns it unchanged.
						request.Url = request.Url.Replace ("api.backend.example", fullServer);
					} catch (Exception) {

					}
				}
			}

			// The count is raised here, because OnCompleted or OnError lowers it again.
			ConnectionCount++;
			// Pool names with no entry in NamedQueues fall through to the "Default" queue.
			if( (AllowRequestsToBeProcessed == true) && (NamedQueues.ContainsKey(RequestPool)) ) {
				NamedQueues[RequestPool].RequestThreadPool.QueueWorkItem( () => {
					Execute(request);
				});
			} else if (AllowRequestsToBeProcessed == true) {
				NamedQueues["Default"].RequestThreadPool.QueueWorkItem( () => {
					Execute(request);
				});
			}
		}

		/// <summary>
		/// Waits on _QueueLock until requests holds an item, then runs it. A dequeued null ends the
		/// thread and an interrupt restarts the wait. Any other exception that escapes the inner
		/// handler stops the loop with a "Worker dead" log.
		/// </summary>
		public void RequestWorker() {
			while (true ) {
				try {
					JsonRequest request = null;

					lock(_QueueLock) {
						// The wait sits in a loop so that the count is checked again after each
						// wake-up, because another worker may have taken the item first.
						while(requests.Count == 0 ) {
							Monitor.Wait(_QueueLock);
						}
						request = requests.Dequeue();
					}
					
					if( request != null ) {
						try {
							Thread.CurrentThread.IsBackground = false;
							Execute(request);
						} 
						catch( System.Exception e ) {
							Debug.LogError("Exception executing request:" + Thread.CurrentThread.Name + ":" + request.WWWForm.data.Length + ":" + e.Message);
						}
					} else {
						Debug.Log ("Null request queued worker thread exiting:" + Thread.CurrentThread.Name);
						return;
					}
				} catch( ThreadInterruptedException ) {
				} catch( System.Exception ) {
					break;
				}
			}
			Debug.Log ("Worker dead:" + Thread.CurrentThread.Name);
		}
		
		public void Call() {
		}
		
		/// <summary>
		/// Dequeues and runs one request only when both limits allow it and the queue is not empty.
		/// For example, MaxConnections 1 with ConnectionCount 0, GlobalMaxConnections 1 with
		/// GlobalConnectionCount 0, and one queued request passes the check, and the count rises to
		/// 1 before Execute runs.
		/// </summary>
		private void InternalCall() {
			if( (MaxConnections == -1 || ConnectionCount < MaxConnections) &&
			    (GlobalMaxConnections == -1 || GlobalConnectionCount < GlobalMaxConnections) &&
			    requests.Count > 0 ) {
				ConnectionCount++;
				JsonRequest request = requests.Dequeue();
				
				if (request != null) {
					Execute(request);
				} else {
					Call();
				}
				
			}
		}
		
		/// <summary>
		/// Marks the request complete before sending. The outcome arrives later through
		/// OnCompleted, OnError or OnProgress, which the event lambdas below call with this same
		/// JsonRequest.
		/// </summary>
		public void Execute(JsonRequest request) {
			request.IsComplete = true;

			HttpRequest hr = new HttpRequest() {
				Url = request.Url
			};

			// GET requests carry the form in the URL through JsonRequest.Url, so only POST
			// attaches it as the body.
			if(request.HttpRequestMethod==HttpRequestMethod.Post)
				hr.WWWForm = request.WWWForm;

			string CopiedCookieMonsterHere = CookieMonster;
			hr.AddHeader("User-Agent", HttpUserAgent);
			hr.AddHeader("Referer", HttpRequest.GetBaseUrl());
			hr.AddHeader("Cookie", CopiedCookieMonsterHere); //Its important that Current instance cookies are known and send as requests are coming in fast. if they use old get()'s onsuccess it will rewrite the cookie pool. 

			hr.RequestDone += (HttpRequest) => OnCompleted(request, HttpRequest);
			hr.RequestFailed += (HttpRequest, error) => OnError(request, HttpRequest, error);
			hr.RequestProcessing += (HttpRequest, progress) => OnProgress(request, HttpRequest, progress);
			hr.MaxRetries = MaxRetries;
			hr.RetryDelay = RetryDelay;

			request.Status = JsonRequestStatus.Connecting;
			hr.DownloadProcessThreaddable();
		}
		
		#region Protocol Methods
		public static void Protocol(string protocolName) {
			Protocol(protocolName, null);
		}

		public static void Protocol(string protocolName, RequestParams param) {
			Protocol(protocolName, param, null);
		}
		
		public static void Protocol(string protocolName, RequestParams param, JsonResponse.CallbackHandler callbackHandler, int priority = 0) {
			Protocol(protocolName, param, callbackHandler, null, priority);
		}
		
		/// <summary>
		/// Builds one protocol call. With no jsonRequest it is sent on its own; otherwise it is
		/// appended to that batch, whose Priority becomes the higher of the two, and it goes out
		/// when that batch is sent.
		/// </summary>
		public static void Protocol(string protocolName, RequestParams param, JsonResponse.CallbackHandler callbackHandler, object bind, int priority = 0, JsonRequest jsonRequest = null) {
			ProtocolRequest request = new ProtocolRequest(protocolName, param, bind, priority);
			request.JsonResponseHandler = callbackHandler;

			if (jsonRequest == null) {
				request.Send();
			} else {
				jsonRequest.AddRequest(request);
			}
		}
		
		public static HttpRequestControl Instance {
			get {
				return GetOrCreate();
			}
		}
		#endregion
		
		#region Control Static Methods
		/// <summary>
		/// Creates the instance for a name on first use and returns the same one afterwards;
		/// Instance uses "default".
		/// </summary>
		public static HttpRequestControl GetOrCreate (string name="default") {
			if (!instances.ContainsKey(name)) {
				HttpRequestControl control = new HttpRequestControl();
				instances[name] = control;
			}
			return instances[name];
		}
		
		/// <summary>
		/// Sets Resetting, which stops CreateIfNeedThreads from starting threads in any instance
		/// built afterwards. It then clears each instance's thread list and drops all instances, so
		/// the next GetOrCreate builds a new one.
		/// </summary>
		public static void Reset (){
			Resetting = true;
			foreach(KeyValuePair< string, HttpRequestControl > instanceObject in instances)
			{ 
				for( int i = 0; i < MaxRequestThreads; ++i )  {
					instanceObject.Value.AddRequest(null);
				}
				instanceObject.Value.ThreadList.Clear();
			}
			instances.Clear();
			return;
		}
		
		private void OnCompleted (JsonRequest request, HttpRequest HttpRequest) {
			var responseHeaders = HttpRequest.ResponseHeaders;
			// The session is started from the first response carrying this header and is not
			// restarted while one is active.
			if (responseHeaders != null && responseHeaders.Count > 0 && responseHeaders.ContainsKey("UNITY-PHPSESSIONID") && !EvdaFen.Net.Service.Session.IsSessionStarted) {
				EvdaFen.Net.Service.Session.Start(responseHeaders["UNITY-PHPSESSIONID"]);
			}
			// The body is decoded as UTF-8 and parsed, and the callbacks run inside
			// ResponseHandler before the count drops.
			request.ResponseHandler(System.Text.Encoding.UTF8.GetString(HttpRequest.Data));
			request = null;
			
			ConnectionCount--;
			Call();
		}
		
		private void OnError (JsonRequest request, HttpRequest HttpRequest, Exception error) {
			if( error.ToString().Contains("SocketException")) {
			}
			// Passing null makes ErrorHandler build placeholder responses for every header in the
			// batch, so each callback receives the error.
			request.ErrorHandler(error, null);
			request = null;
			
			ConnectionCount--;
			Call();
		}
		
		private void OnProgress (JsonRequest request, HttpRequest HttpRequest, float Progress){
			// ProgressHandler treats -1 as still connecting and any other value as downloading.
			request.ProgressHandler(Progress);
		}
		#endregion
	}
}
