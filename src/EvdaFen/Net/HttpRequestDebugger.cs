/*
 * Copies the static HttpRequest state, the thread pool counters and the request queues into public
 * fields each frame so they can be watched in the Unity inspector. One-shot flags trigger actions
 * when they are set. Awake removes the component outside debug builds. A date field shows "Never"
 * while its source holds the default DateTime, and the connection events refresh some of these
 * fields between frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Http;
using EvdaFen.Net.Protocol;
using UnityEngine;

namespace EvdaFen.Net
{
	public class HttpRequestDebugger : MonoBehaviour
	{
		/// <summary>
		/// Starts at the current location. Awake pushes an edited value to HttpRequest, and after
		/// that Update copies the live value back every frame, so later edits are overwritten.
		/// </summary>
		public HttpRequest.LoadLocation LoadLocation = HttpRequest.CurrentLoadLocation;
		/// <summary>
		/// Stays at -1 until the first Update copies the thread pool figures.
		/// </summary>
		public int MaxThreads = -1;
		public int MinThreads = -1;
		public int ActiveThreads = -1;
		public int InUseThreads = -1;
		private string datetimeFormat = "yyyy-MM-dd HH:mm:ss";

		/// <summary>
		/// One-shot switches: Update resets each one to false and performs its action once.
		/// </summary>
		public bool ForceNextHttpRequest = false;
		public bool ForceNextHttpDownload = false;
		public bool ForceCheckInternetAvailable = false;

		public float ScheduledTestConnectionTimeOut = 0;

		public bool IsInited = false;
		public bool IsTesting = false;
		public bool IsInternetConnectionTested = false;
		public bool InternetAvailable = false;
		public bool HttpRequestControlIsBusy = false;

		public string ConnectionType;
		public string LastTestTriggeredDateTime;
		public string FirstTestedDateTime;
		public string LastTestedDateTime;
		public string LastAvailableDateTime;
		public string LastDroppedDateTime;
		public string LastTestedUrl;

		private DateTime DefaultDateTime = default(DateTime);


		void Awake()
		{
			// Non-debug builds get no debugger: the component destroys itself and skips the rest
			// of Awake.
			if( !UnityEngine.Debug.isDebugBuild)
			{
				Destroy( this );
				return;
			}

			if (LoadLocation != HttpRequest.CurrentLoadLocation)
			{
				HttpRequest.CurrentLoadLocation = LoadLocation;
			}
		}

		void Start()
		{
			// Placeholders shown until the events or Update replace them.
			LastTestTriggeredDateTime = "Never";
			FirstTestedDateTime = "Never";
			LastTestedDateTime = "Never";
			LastAvailableDateTime = "Never";
			LastDroppedDateTime = "Never";

			HttpRequest.OnInternetConnectionAvailable += () =>{
                LastAvailableDateTime = (HttpRequest.LastAvailableDateTime != DefaultDateTime) ? HttpRequest.LastAvailableDateTime.ToString(datetimeFormat) : "Never";
            };

			HttpRequest.OnInternetConnectionDropped += () =>{
                LastDroppedDateTime = (HttpRequest.LastDroppedDateTime != DefaultDateTime) ? HttpRequest.LastDroppedDateTime.ToString(datetimeFormat) : "Never";
            };

            HttpRequest.OnInternetConnectionTested += () =>{
				// Each tested event writes the latest test time into FirstTestedDateTime.
				FirstTestedDateTime = (HttpRequest.LastTestedDateTime != DefaultDateTime) ? HttpRequest.LastTestedDateTime.ToString(datetimeFormat) : "Never";
			};
		}

		void Update()
		{
			InternetAvailable = HttpRequest.IsInternetConnectionAvailable;

			IsInited = HttpRequest.IsInited;
			IsTesting = HttpRequest.IsTesting;

			IsInternetConnectionTested = HttpRequest.IsInternetConnectionTested;
			ScheduledTestConnectionTimeOut = HttpRequest.ScheduledTestConnectionTimeOut;

			LastTestTriggeredDateTime = (HttpRequest.LastTestTriggeredDateTime != DefaultDateTime) ? HttpRequest.LastTestTriggeredDateTime.ToString(datetimeFormat) : "Never";
			LastTestedDateTime = (HttpRequest.LastTestedDateTime != DefaultDateTime) ? HttpRequest.LastTestedDateTime.ToString(datetimeFormat) : "Never";
			LastTestedUrl = HttpRequest.LastTestedUrl;
			HttpRequestControlIsBusy = HttpRequestControl.IsLocked;
            LoadLocation = HttpRequest.CurrentLoadLocation;

			if( ForceNextHttpRequest )
			{
				ForceNextHttpRequest = false;
				// Resets the control's lock before calling it; that lock is what
				// HttpRequestControlIsBusy reports.
				HttpRequestControl.ResetLock();
                HttpRequestControl.Call();
			}

			if( ForceNextHttpDownload )
			{
				ForceNextHttpDownload = false;
				HttpDownloadControl.Call();
			}

			if( ForceCheckInternetAvailable )
			{
				ForceCheckInternetAvailable = false;
				HttpRequest.TestInternetConnection();
			}

			MaxThreads = Request.SmartThreadPool.MaxThreads;
			MinThreads = Request.SmartThreadPool.MinThreads;
			ActiveThreads = Request.SmartThreadPool.ActiveThreads;
			InUseThreads = Request.SmartThreadPool.InUseThreads;

            // Any reachability other than carrier data or local network shows as "No connection".
            switch(HttpRequest.UnityInternetReachability)
            {
                case NetworkReachability.ReachableViaCarrierDataNetwork:
                    ConnectionType = "3G/4G/LTE";
                    break;
                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    ConnectionType = "WIFI/LAN";
                    break;
                default:
                    ConnectionType = "No connection";
                    break;
            }
		}

        /// <summary>
        /// Shortcuts to the singletons used by the force flags and by RequestData.
        /// </summary>
        HttpRequestControl HttpRequestControl { get { return HttpRequestControl.Instance; } }
        HttpDownloadControl HttpDownloadControl { get { return HttpDownloadControl.Instance; } }

        /// <summary>
        /// Builds a fresh snapshot on each read: the current download first if there is one, then
        /// the queued JSON requests, then the queued downloads. Every non-empty entry uses the same
        /// nine keys.
        /// </summary>
        public List<Hashtable> RequestData
		{
			get
			{
				List<Hashtable> requests = new List<Hashtable>();

                if (HttpDownloadControl.CurrentRequest != null)
                {
                    requests.Add(DownloadRequestToHashtable(HttpDownloadControl.CurrentRequest));
                }

                foreach (JsonRequest requestData in HttpRequestControl.Requests)
                {
                    requests.Add(JsonRequestToHashtable(requestData));
                }

                foreach (HttpDownloadRequest requestData in HttpDownloadControl.Requests)
                {
                    requests.Add(DownloadRequestToHashtable(requestData));
                }

				return requests;
			}
		}

        private Hashtable JsonRequestToHashtable(JsonRequest request)
		{
            // A null request, or one without an HttpRequest, becomes an empty hashtable rather
            // than being skipped, so every queued JSON request still has an entry.
            if (request == null) return new Hashtable();
            if (request.HttpRequest == null) return new Hashtable();

            Hashtable value = new Hashtable();
            value.Add("Id", request.Id);
            value.Add("RequestType", JsonRequest.RequestTypeToString(request.RequestType));
            value.Add("Url", request.Url);
            value.Add("IsComplete", request.IsComplete);
            value.Add("Enabled", request.Enabled);
            value.Add("Status", request.Status.ToString());
            value.Add("HttpRequest", request.HttpRequest.ToString());
            value.Add("JsonData", request.BuildJsonData());
            value.Add("Progress", request.HttpRequest.Progress);

			return value;
		}

        /// <summary>
        /// Download entries carry fixed values for RequestType, Status and JsonData, and take
        /// Progress from the request itself rather than from its HttpRequest.
        /// </summary>
        private Hashtable DownloadRequestToHashtable(HttpDownloadRequest request)
        {
            Hashtable value = new Hashtable();
            value.Add("Id", request.Id);
            value.Add("RequestType", "file");
            value.Add("Url", request.Url);
            value.Add("IsComplete", request.IsComplete);
            value.Add("Enabled", request.Enabled);
            value.Add("Status", "Downloading");
            value.Add("HttpRequest", request.HttpRequest.ToString());
            value.Add("JsonData", string.Empty);
            value.Add("Progress", request.Progress);

            return value;
        }
	}
}
