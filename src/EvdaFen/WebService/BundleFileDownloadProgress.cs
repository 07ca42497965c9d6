/*
 * Tracks one bundle file through its download, extract and move phases and folds them into a
 * single 0..1 value, except in DirectMode, where only downloaded bytes count. Sync copies the size
 * and mode from a BundleFileInfo and marks the file Complete when the history holds the same Md5.
 * The setters for DownloadedFileSize (in the base class) and TotalFilesMoved call
 * OnProgressChanged, which moves the state to Complete once the relevant counters match. Each
 * state change is reported through the static LogMessage event as a tab-separated line.
 */
using UnityEngine;

using System;

namespace EvdaFen.WebService
{
	[Serializable]
	public class BundleFileDownloadProgress : FileDownloadProgress
	{
		ParallelBundleUpdateService ParallelBundleUpdateService;

		/// <summary>
		/// Each instance takes the next value of the static Counter at construction, starting at 1,
		/// and log lines carry it as the request id.
		/// </summary>
		int requestId;
		
		/// <summary>
		/// Starts with an empty handler, so raising the event works with no subscribers.
		/// </summary>
		public static event Action<string> LogMessage = delegate {};
		static int Counter = 0;
		
		public int OrderId;
		
		public bool DirectMode;
		
		public long ExtractedBytes;
		public long BytesToExtract;
		
		
		public int TotalFilesToMove;
		int _totalFilesMoved;
		/// <summary>
		/// The setter calls OnProgressChanged, so the file can reach Complete when the last file is
		/// moved.
		/// </summary>
		public int TotalFilesMoved
		{
			get
			{
				return _totalFilesMoved;
			}
			set
			{
				_totalFilesMoved = value;
				OnProgressChanged();
			}           
		}
	
		public BundleFileDownloadProgress(ParallelBundleUpdateService ParallelBundleUpdateService, 
			string FileName, long TotalFileSize = 0, long DownloadedFileSize = 0, ProgressState State = ProgressState.Idle): 
			base(FileName, TotalFileSize, DownloadedFileSize, State)
		{
			this.ParallelBundleUpdateService = ParallelBundleUpdateService;
			requestId = ++Counter;
			//increase on create
		}
		
		#region progress calculation
		
		/// <summary>
		/// Phase weights for the combined value: download 50%, extract 40%, move 10%. They sum to
		/// 1.
		/// </summary>
		const float MainProgressRatio1 = .5f;
		const float MainProgressRatio2 = .4f;
		const float MainProgressRatio3 = .1f;
		
		#region syncronization manager
		public void Sync(BundleFileInfo BundleFileInfo, BundleHistoryInfo BundleHistoryInfo = null)
		{
			if (BundleFileInfo != null)
			{
				DirectMode = BundleFileInfo.DirectMode;
				
				TotalFileSize = BundleFileInfo.Size;
				// The file is marked complete only when the history holds the same non-empty Md5
				// under this name. A mismatch leaves the state and downloaded size as they were,
				// so it never undoes an earlier Complete.
				if (BundleHistoryInfo != null && !string.IsNullOrEmpty(BundleFileInfo.Md5) && BundleFileInfo.Md5.Equals(BundleHistoryInfo.GetMd5(BundleFileInfo.Name)))
				{
					DownloadedFileSize = BundleFileInfo.Size;
					State = ProgressState.Complete;
				}
			}
		}
		#endregion
		
		#region progress properties
		float bfdpLastProgress = 0;
		//overrides Filedownloader Progress
		public override float Progress
        {
            get
            {				
				if (State == ProgressState.Complete)
				{
					return 1.0f;
				}
				
				if (DirectMode)
				{
					return base.Progress;
				}
				else
				{
	                // Each active phase counts the earlier phases as full. For example, Extracting
	                // at ExtractProgress 0.5 gives 0.5 + 0.5 × 0.4 = 0.7, and Moving starts at
	                // 0.9.
	                float totalProgress = 0;
					//Download Phase - default
					switch (State)
					{
						case	ProgressState.Downloading:
							totalProgress = base.Progress * MainProgressRatio1;
							break;
						case	ProgressState.Extracting:
							totalProgress = MainProgressRatio1 + ExtractProgress * MainProgressRatio2;
							break;
						case	ProgressState.Moving:
							totalProgress = .9f + MoveProgress * MainProgressRatio3;
							break;
					}
					
					// Reached for states outside the three phases, or when a phase yields 0
					// (Downloading with no bytes yet). The value is then the weighted sum of all
					// three sub-progresses, so 1, 1, 0 gives 0.9.
					if (totalProgress == 0)
					{
						var datProgress = base.Progress;
						var extProgress = ExtractProgress;
						var movProgress = MoveProgress;
						
						// When all three phases are full, 1 is returned without computing the
						// weighted sum.
						if (datProgress == 1 && extProgress == 1 && movProgress == 1)//whole progress could be unity..,
						{
							return 1;
						}
						
						totalProgress = datProgress * MainProgressRatio1 + extProgress *  MainProgressRatio2 + movProgress * MainProgressRatio3;
					}
				    
					
				    var newProgress = Mathf.Clamp01(totalProgress);
					bfdpLastProgress = newProgress; 
				    return bfdpLastProgress;//if new progress is less, just adapt
				}
			}
        }
		
		float lastExtractProgress = 0;
		public virtual float ExtractProgress
		{
			get
			{
				// Returns 0 until BytesToExtract is set. The value never drops until ResetProgress
				// runs: after 300 of 1000 bytes it returns 0.3, and a later reading of 200 still
				// returns 0.3.
				if (BytesToExtract == 0)
				{
					return 0;
				}
				else
				{
					if (ExtractedBytes == BytesToExtract)
					{
						return 1.0f;
					}
					
					float KBpercentage = 0;
					if (BytesToExtract == 0)
					{ 
						Debug.Log("Division by zero!!!!!! Extract Progress!!!!!!");
					}
					else
					{
						KBpercentage = Mathf.Min(1.0f, (float) ExtractedBytes / (float) BytesToExtract);
					}
					
					if (KBpercentage > lastExtractProgress)
					{
						lastExtractProgress = KBpercentage;
					}
					
					return lastExtractProgress;  
				}
			}
		}

		float lastMoveProgress = 0;
		public virtual float MoveProgress
		{
			get
			{
				// Returns 0 until at least one file is moved and the move count is known. Like
				// ExtractProgress, it only rises between resets.
				if (TotalFilesMoved == 0)
				{
					return 0;
				}
				else if(TotalFilesToMove == 0)
				{
					return 0;
				}
				else
				{
					if (TotalFilesMoved == TotalFilesToMove)
					{
						return 1.0f;
					}
					float MPpercentage = 0;
					if (TotalFilesToMove == 0)
					{ 
						Debug.Log("Division by zero!! Move Progress!!!!");
					}
					else
					{
						MPpercentage = Mathf.Min(1.0f, (float) TotalFilesMoved / (float) TotalFilesToMove);
					}
					
					if (MPpercentage > lastMoveProgress)
					{
						lastMoveProgress = MPpercentage;
					}

					return lastMoveProgress;  
				}
			}
		}
		#endregion
		
		
		/// <summary>
		/// The state before the reset is restored after the base reset, so only the counters and
		/// cached values go back to zero. BytesToExtract and TotalFilesToMove are kept.
		/// </summary>
		public override void ResetProgress ()
		{
			var lastState = State;
			
			base.ResetProgress ();
			
			State = lastState;
			bfdpLastProgress = 0.0f;
			lastExtractProgress = 0.0f;
			lastMoveProgress = 0.0f;
			
			ExtractedBytes = 0;
			// Setting this also runs OnProgressChanged through the property setter.
			TotalFilesMoved = 0;
		}
		#endregion
		
		#region progress related events
		/// <summary>
		/// Once Complete, the state never changes here. In DirectMode, completion needs downloaded
		/// bytes equal to a positive total size. Otherwise it needs all of a positive number of
		/// files moved, so a finished download alone does not complete the file.
		/// </summary>
		protected override void OnProgressChanged ()
		{
			//if download-progress is complete, we assume we are completed downloading...
			//or update local download progress completion..
			if (State == ProgressState.Complete)
			{
				return;
			}
			
			if (DirectMode)
			{
				//when completed
				if (TotalFileSize == DownloadedFileSize && TotalFileSize > 0)
				{
					State = ProgressState.Complete;
				}
			}
			else
			{
				if (TotalFilesToMove == TotalFilesMoved && TotalFilesToMove > 0)
				{
					State = ProgressState.Complete;
				}
			}
		}//OnProgressChanged
		#endregion
		
		/// <summary>
		/// Always reports the full file size, however far the download has got.
		/// </summary>
		public override long GetDiskSpaceRequired ()
		{	
			return TotalFileSize;
		}//GetDiskSpaceRequired()
		
		#region logging & debugging
		
		protected override void TriggerOnStateChanged (ProgressState lastState)
		{
			base.TriggerOnStateChanged (lastState);
			
			// Leaving Idle logs START before the line for the new state.
			if (lastState == ProgressState.Idle)
			{
				InternalLogMessage("START");
			}
			
			switch(State)
			{
				case ProgressState.Idle:
					InternalLogMessage("IDLE");
					break;
				
				case ProgressState.Queued:
					InternalLogMessage("QUEUED");
					break;
				
				case ProgressState.Downloading:
					InternalLogMessage("DOWNLOADING");
					break;
				
				case ProgressState.Extracting:
					InternalLogMessage("EXTRACTING", "", DownloadedFileSize);
					break;
				
				case ProgressState.Moving:
					InternalLogMessage("MOVING", "");
					break;
				
				case ProgressState.Complete:
					InternalLogMessage("END", "", DownloadedFileSize);
					break;
				
				case ProgressState.Error:
					// Line breaks in the exception text are replaced with a literal \n, so each
					// log entry stays on one tab-separated line.
					InternalLogMessage("ERROR", ErrorType + ": " + (Exception == null ? "?" : System.Text.RegularExpressions.Regex.Replace(Exception.ToString(), @"\r\n?|\n", @"\n")));
					break;
			}
		}
		
		void InternalLogMessage(string logType = "UNKNOWN", string status = "", long receiveLength = 0)
		{	
			//find host and port..
			string 	BaseUrl = ParallelBundleUpdateService.BundleUpdateInfo == null
				|| string.IsNullOrEmpty(ParallelBundleUpdateService.BundleUpdateInfo.BaseUrl)
				?
					"http://undefined.host/" : 
					ParallelBundleUpdateService.BundleUpdateInfo.BaseUrl;
			
			// Host, port and path in the log come from the service's base URL joined with the file
			// name, or from a placeholder host when no URL is set.
			var Uri = new Uri(BaseUrl + FileName);
			InternalLogMessage(Uri.Host, Uri.Port, "GET", "BUSF", requestId, Uri.PathAndQuery, 0, logType, status, receiveLength);
		}

		/// <summary>
		/// Joins ten fields with tabs in a fixed order. The instance overload always passes GET,
		/// BUSF and a send length of 0.
		/// </summary>
		static void InternalLogMessage(string host, int port, string method, string handler, int requestId, string pathAndQuery = "", int sendLength = 0,
			string logType = "UNKNOWN", string status = "", long receiveLength = 0)
		{
			if (LogMessage != null)
			{
				var fields = new string[] { 
					host,
					port.ToString(),
					method,
					handler,
					requestId.ToString(),
					pathAndQuery,
					sendLength.ToString(),
					
					logType,
					status,
					receiveLength.ToString() };
				LogMessage(string.Join("\t", fields));
			}
		}
		
		#endregion
	}
}
