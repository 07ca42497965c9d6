using System;
using System.Collections.Generic;
using EvdaFen.IO;
using EvdaFen.Threading;

namespace EvdaFen.Net {
	/**
	 * Download controller
	 * 
	 * To use this class: 
	 * 
	 * HttpDownloadControl.Instance.RequestQueueBack(new HttpDownloadRequest() {
	 *		SuccessHandler = (_request) => {
	 * 			Texture2D tex = new Texture2D(1, 1);
	 * 			tex.LoadImage(_request.HttpRequest.Data);
	 * 			
	 * 			image.material.mainTexture = tex;
	 * 			return true;
	 * 		},
	 * 		FailureHandler = (_request) => {
	 * 			Texture2D tex = iconPlaceholder;
	 * 
	 * 			image.material.mainTexture = tex;
	 * 
	 * 			return true;
	 * 		},
	 * 		ProcessHandler = (_request, _progress) => {
	 * 			
	 * 		},
	 * 
	 * 		Url = "http://site.example/assets/image_600.jpg"
	 * });
	 */
	public class HttpDownloadControl {
		private HttpDownloadRequest currentRequest = null;
		private int counter                        = 0;
		private Queue<HttpDownloadRequest>requests = new Queue<HttpDownloadRequest>();
		private string httpUserAgent               = null;
		private int connectionCount                = 0;
		public  int MaxConnections                 = DefaultInstanceMaxConnections;
		

		public static int GlobalMaxConnections {
			get {
				return globalMaxConnections;
			}
			set {
				globalMaxConnections = value;
				
				// Re-process all instances when connection is changed
				foreach (HttpDownloadControl i in instances.Values) {
					i.Call();
				}
			}
		}

		public int ConnectionCount {
			get {
				return this.connectionCount;
			}
			set {
				// Keeps the shared total in step with this instance's count. For example, going
				// from 2 to 1 takes 1 off GlobalConnectionCount.
				GlobalConnectionCount += (value - this.connectionCount);
				this.connectionCount = value;
			}
		}

		public Queue<HttpDownloadRequest> Requests {
			get {
				return requests;
			}
		}

		public string HttpUserAgent {
			get {
				if (httpUserAgent == null) {
					httpUserAgent = "UnityPlayer";
				}
				
				return httpUserAgent;
			}
			set {
				httpUserAgent = value;
			}
		}

		/**
		 * Adds a download request to the queue
		 */
		public void AddRequest(HttpDownloadRequest request) {
			request.Id = counter++;
			request.Enabled = true;
			
			requests.Enqueue(request);
		}
		
		/**
		 * Process the queue 
		 */
		public void Call() {
			// Processing always runs on the main thread, so calls made from network callbacks on
			// other threads are safe to pass through here.
			UIThreadDispatcher.Instance.EnqueueOnMainThread(InternalCall);
		}
		/**
		 * Limit of retries
		 */

		public static float RetryDelay = 3f; // Seconds
		/// <summary>
		/// Copied into each HttpRequest when it starts, so a change only affects requests started
		/// afterwards.
		/// </summary>
		public static int MaxRetries = 0;

		/**
		 * Process the queue 
		 */
		private void InternalCall() {
			// Do not process more than MaxConnections
			if (MaxConnections != -1 && ConnectionCount >= MaxConnections) {
				return;
			}
			
			// Do not process more than GlobalMaxConnections
			if (GlobalMaxConnections != -1 && GlobalConnectionCount >= GlobalMaxConnections) {
				return;
			}
			
			// Do not process when queue is empty
			if (requests.Count <= 0) {
				return;
			}
		
			// Increment and start it
			currentRequest = requests.Dequeue();

			// A disabled or null entry uses up no connection. Call() is queued again so the next
			// entry is tried on a later main-thread pass.
			if (currentRequest == null || currentRequest.Enabled == false) {
				Call();
				return;
			}
			
			// This must be incremented before Execute, because OnCompleted and OnError decrement
			// it; the count would drift if the order or pairing changed.
			ConnectionCount ++;

			Execute(currentRequest);
		}
		
		/**
		 * Send a download request
		 */
		public void Execute(HttpDownloadRequest request) {
			// The HttpRequest has to exist already; Send() creates it, but calling Execute
			// directly on a fresh request object does not.
			HttpRequest httpRequest = request.HttpRequest;
			
			httpRequest.Url = request.Url;
			httpRequest.AddHeader("User-Agent", HttpUserAgent);
			httpRequest.AddHeader("Referer", HttpRequest.GetBaseUrl());
			// The handlers capture this request rather than currentRequest, which may be
			// overwritten by later requests when MaxConnections is above 1.
			httpRequest.RequestDone       += (_request) => {
				OnCompleted(request, _request);
			};

			httpRequest.RequestFailed     += (_request, _error) => {
				OnError(request, _request, _error);
			};

			httpRequest.RequestProcessing += (_request, _progress) => {
				OnProgress(request, _request, _progress);
			};
			httpRequest.MaxRetries = MaxRetries;
			httpRequest.RetryDelay = RetryDelay;
			httpRequest.Start();
		}
		
		/**
		 * Returns current request in download progress
		 */
		public HttpDownloadRequest CurrentRequest {
			// Holds only the most recently started request; it is cleared when any request
			// finishes, even if other requests are still running.
			get {
				return currentRequest;
			}
		}

		// Shortcut for a single instant downloading
		
		/**
		 * Quick way to download an url and run success / error handlers
		 */
		public static void Download(string Url, Func <HttpDownloadRequest, bool> ResponseHandler, Func <HttpDownloadRequest, bool> FailureHandler, Action<HttpDownloadRequest, float> ProgressHandler = null) {
			Download(Url, null, ResponseHandler, FailureHandler, ProgressHandler);
		}
		
		/**
		 * Quick way to download an url and run success / error handlers
		 */
		public static void Download(string Url, string LocalPath, Func <HttpDownloadRequest, bool> ResponseHandler, Func <HttpDownloadRequest, bool> FailureHandler, Action<HttpDownloadRequest, float> ProgressHandler = null) {
			// A null LocalPath makes the request save to a random temporary file.
			CreateDownloadRequest(Url, LocalPath, ResponseHandler, FailureHandler, ProgressHandler).Send(); // This will add the request and call the http.
		}	

		public static HttpDownloadRequest CreateDownloadRequest(string Url, string LocalPath, Func <HttpDownloadRequest, bool> SuccessHandler, Func <HttpDownloadRequest, bool> FailureHandler, Action<HttpDownloadRequest, float> ProgressHandler = null) {
			return new HttpDownloadRequest() {
				SuccessHandler  = SuccessHandler,
				FailureHandler  = FailureHandler,
				ProgressHandler = ProgressHandler,
				Url             = Url,
				LocalPath       = LocalPath
			};
		}
		
		/**
		 * HttpControl instances and global constraints (for parallel http download can be used multiple instances)
		 */
		private static int globalMaxConnections   = 1; // This limit may be useful for 2g connections
		private static int GlobalConnectionCount  = 0;
		public static int DefaultInstanceMaxConnections = 1;
		private static Dictionary<string, HttpDownloadControl> instances = new Dictionary<string, HttpDownloadControl>();
		
		/**
		 * Return a shared instance of downlaod control
		 */
		public static HttpDownloadControl Instance { 
			get { 
				return GetOrCreate("default");
			} 
		}

		/// <summary>
		/// Instances are kept by name for the rest of the run and are never removed; the same name
		/// always returns the same instance.
		/// </summary>
		public static HttpDownloadControl GetOrCreate(string name = "default") {
			if (instances.ContainsKey(name)) {
				return instances[name];
			}
			
			HttpDownloadControl instance = new HttpDownloadControl();
			
			instances[name] = instance;
			
			return instance;
		}
		
		/**
		 * Handles events from current request
		 */
		private void OnCompleted(HttpDownloadRequest request, HttpRequest HttpRequest) {
			// The request's handlers run before the connection slot is freed and before the next
			// request is queued.
			request.OnComplete();
			
			ConnectionCount --;
			
			currentRequest = null;
			
			Call();
		}
		
		/**
		 * Handles events from current request
		 */
		private void OnCompleted(HttpRequest HttpRequest) {
			this.OnCompleted(currentRequest, HttpRequest);
		}

		/**
		 * Handles events from current request
		 */
		private void OnError(HttpDownloadRequest request, HttpRequest HttpRequest, Exception error) {
			request.OnError();
			
			ConnectionCount --;
			
			currentRequest = null;
			
			Call();			
		}

		/**
		 * Handles events from current request
		 */
		private void OnError(HttpRequest HttpRequest, Exception error) {
			OnError(currentRequest, HttpRequest, error);
		}

		/**
		 * Handles events from current request
		 */
		private void OnProgress(HttpDownloadRequest request, HttpRequest HttpRequest, float Progress) {
			request.OnProgress(Progress);
		}
		
		/**
		 * Handles events from current request
		 */
		private void OnProgress(HttpRequest HttpRequest, float Progress) {
			OnProgress(currentRequest, HttpRequest, Progress);
		}
	}
}
