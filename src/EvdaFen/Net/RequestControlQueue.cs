using Amib.Threading;
using System.Threading;
using UnityEngine;

namespace EvdaFen.Net {
	/// <summary>
	/// Wraps one SmartThreadPool that runs JsonRequest executions for one named queue, so a slow
	/// data model does not hold up the others.
	/// </summary>
	public class RequestControlQueue {
		//Queue for JSON Request messages
		public SmartThreadPool RequestThreadPool;
		public object _QueueLock = new object ();
		
		public RequestControlQueue() {
			STPStartInfo stp = new STPStartInfo() {
				IdleTimeout = 10000, // Idle timeout in milliseconds
				MaxWorkerThreads = 4, // Maximum number of threads in the pool 
				MinWorkerThreads = 2, // Minimum number of threads in the pool 
				ThreadPriority = System.Threading.ThreadPriority.Normal, // The priority of the worker threads
			};
			RequestThreadPool = new SmartThreadPool(stp);
			// Exceptions thrown inside a queued work item are sent to the Unity log instead of
			// being lost on the worker thread.
			RequestThreadPool.ExceptionDelegate += Debug.LogException;
		}
		
		/// <summary>
		/// minThread may be 0, so an idle queue keeps no threads; maxThread caps how many requests
		/// of this queue run at once.
		/// </summary>
		public RequestControlQueue(int minThread, int maxThread) {
			STPStartInfo stp = new STPStartInfo() {
				IdleTimeout = 10000, // Idle timeout in milliseconds
				MaxWorkerThreads = maxThread, // Maximum number of threads in the pool 
				MinWorkerThreads = minThread, // Minimum number of threads in the pool 
				ThreadPriority = System.Threading.ThreadPriority.Normal, // The priority of the worker threads
			};
			RequestThreadPool = new SmartThreadPool(stp);
			RequestThreadPool.ExceptionDelegate += Debug.LogException;
		}
	}
}
