/*
 * Serializable snapshot of a bundle update's progress: the file being handled, byte and file
 * counters with their totals, a state and a message.
 */
using System;

namespace EvdaFen.WebService {
	[Serializable]
	public class BundleUpdateProgress {
	    public string FileName;
	    private long _CurrentSize = 0;
	    private long _TotalSize = 0;

	    public int CurrentCount = 0;
	    public int TotalCount = 0;

	    public BundleUpdateProgressState State;
	    public string Message;

	    public int FilesToProcess;

	    public long CurrentSize {
	        get { 
	            return _CurrentSize; 
	        }
	        set { 
	            _CurrentSize = value;
	        }
	    }

	    public long TotalSize {
	        get { 
	            return _TotalSize; 
	        }
	        set { 
	            _TotalSize = value;
	        }
	    }

	    /// <summary>
	    /// Multi-line dump of the fields for logging, with TotalSize listed before CurrentSize.
	    /// </summary>
	    public override string ToString()
	    {
	        return string.Format("FileName: {0}\nStatus: {1}\nTotalSize: {2}\nCurrentSize: {3}\nTotalCount: {4}\nCurrentCount: {5}\nMessage: {6}",
	            FileName, State, TotalSize, CurrentSize, TotalCount, CurrentCount, Message);
	    }
	}
}
