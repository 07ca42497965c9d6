/*
 * Sends each event to a list of IEventLoggable sinks after merging in default parameters. LogEvent
 * copies the parameters, adds any default key the caller did not set, and checks the thread name
 * to see whether it runs on Unity's main thread. It then calls Dispatch, which calls threadable
 * sinks directly when off the main thread. Every other call is queued onto the main thread through
 * the MvvmCross main-thread dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Amib.Threading;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using EvdaFen;
using EvdaFen.Diagnostics;
using System.Threading;

namespace EvdaFen.Diagnostics
{
	public class EventLoggingService : IEventLoggable
	{
		/// <summary>
		/// Set up with two to four workers and a ten-second idle timeout; exceptions from its work
		/// items go to Debug.LogException.
		/// </summary>
		SmartThreadPool threadPool;
		
		public EventLoggingService (IEnumerable<IEventLoggable> eventLoggables, Dictionary<string,object> defaultParams = null)
		{
			this.EventLoggables = new List<IEventLoggable> (eventLoggables);
			this.DefaultParams = defaultParams;
			
			STPStartInfo info = new STPStartInfo ();
			info.IdleTimeout = 10000;
			info.MaxWorkerThreads = 4;
			info.MinWorkerThreads = 2;
			info.ThreadPriority = System.Threading.ThreadPriority.Normal;

			threadPool = new SmartThreadPool (info);
			threadPool.ExceptionDelegate += Debug.LogException;
		}
		
		List<IEventLoggable> EventLoggables { get; set; }
		Dictionary<string,object> _DefParams;
		public Dictionary<string,object> DefaultParams {
			get { return _DefParams; }
			private set {
				_DefParams = value;
			}
		}
		
		public bool IsThreadable {
			get { return true; }
		}
		
		public void Dispatch (bool CallerIsMain, string eventName, Dictionary<string,object> Params)
		{
			for (int i = 0; i < EventLoggables.Count; i++) {
				// A sink runs inline only when it is threadable and the caller is off the main
				// thread; on the main thread every sink, threadable or not, is queued.
				if (EventLoggables [i].IsThreadable && !CallerIsMain) {
					(EventLoggables [i]).LogEvent (eventName, Params);
				} else {
					var MainDispatcher = MvxSingleton<IMvxMainThreadDispatcher>.Instance;
					// With no dispatcher registered, sinks on this path receive nothing.
					if (MainDispatcher != null) {
                    	// Copying the index gives each queued lambda its own sink instead of the
                    	// loop's final value of i.
                    	var coll = i;
						MainDispatcher.RequestMainThreadAction (() => {
							(EventLoggables [coll]).LogEvent (eventName, Params);
						});	
					}
				}
			}
		}
		
		public void LogEvent (string eventName, Dictionary<string, object> parameters)
		{
			Dictionary<string,object> newparams = new Dictionary<string, object> (parameters);
			if (DefaultParams != null) {
				foreach (var item in DefaultParams) {
					// Caller values win: a default is added only for keys the caller did not
					// already set.
					if(newparams.ContainsKey(item.Key))
					{
						continue;
					}
					newparams.Add (item.Key, item.Value);
				}
			}

			bool is_main = false;
			try {
				// A null thread name throws here, and the catch leaves is_main false, so unnamed
				// threads are treated as background threads.
				if (System.Threading.Thread.CurrentThread.Name.Contains ("UnityMain")) {
					is_main = true;
				}
			} catch (Exception) {
				;
			}

			Dispatch (is_main, eventName, newparams);
		}
	}
}
