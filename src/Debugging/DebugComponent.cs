/*
 * A Unity component whose context-menu actions exercise background work. They queue jobs on a
 * lazily built SmartThreadPool, copy or salvage SQLite databases, download bundle files and unpack
 * them as zip archives in memory. The shared pool comes from the STP property, so the first action
 * that reads it creates it and sends worker exceptions to Unity's log. The download and verify
 * batches share counter, start and end: the starting action sets counter to the number of files
 * and stamps start, and each job calls DecCounter when it finishes. Awake hooks the threaded log
 * callback that tallies messages and exceptions.
 */
using System;
using UnityEngine;
using System.Threading;
using Amib.Threading;
using EvdaFen.Net.FileDownloader;
using System.IO;
using System.Collections.Generic;
using EvdaFen.IO;
using EvdaFen.Data;
using EvdaFen.IO.Compression;
using Cirrious.CrossCore;
using SellaZo.Services;
using SQLite;
using System.Text;

namespace Debugging
{
	public class DebugComponent : MonoBehaviour
	{
		public enum State
		{
			Stopped,
			Playing,
			Paused
		}
		
		public static event System.Action PlayModeChanged;
		
		static State _last;
		static State _current;
		
		/// <summary>
		/// When true, TestDownloader deletes the local target before each round, so every round
		/// starts without an existing file.
		/// </summary>
		public bool DoFileDelete = false;
		
		public int ExceptionCount = 0;
		
		public int MessageCount = 0;
		
		/// <summary>
		/// Stays null until STP is first read, then holds the same pool for the life of the
		/// component.
		/// </summary>
		SmartThreadPool _stp = null;
		
		/// <summary>
		/// Guards counter and end inside DecCounter, which runs on pool threads.
		/// </summary>
		object counterlock = new object();
		
		/// <summary>
		/// Builds the pool on first read: at most 8 workers, with 2 kept alive, and extra workers
		/// released after a 10 000 ms IdleTimeout. An exception thrown by any queued work item is
		/// passed to Debug.LogException through ExceptionDelegate.
		/// </summary>
		public SmartThreadPool STP
		{
			get
			{
				if(_stp == null)
				{
					var stpi = new STPStartInfo
					{
						IdleTimeout = 10 * 1000,  //10 Seconds.
						MaxWorkerThreads = 8,
						MinWorkerThreads = 2,
						ThreadPriority = System.Threading.ThreadPriority.Normal
					};
					
					_stp = new SmartThreadPool(stpi);
					
					_stp.ExceptionDelegate += new SmartThreadPool.ExceptionHandlerDelegate(UnityEngine.Debug.LogException);
				}
				
				return _stp;
			}
		}

		/// <summary>
		/// Number of work items or download rounds that the loop-based actions run. It can be
		/// edited in the Inspector.
		/// </summary>
		public int LoopCount = 10;
		/// <summary>
		/// Bundle name that TestDownloader appends to both the local TestDownload path and the
		/// server URL.
		/// </summary>
		public string filename = "item-textures-hd_pvretc1-20.bun";

		// Use this for initialization
		void Start()
		{	
			
		}

		void Awake()
		{
			this.ExceptionCount = 0;
			this.MessageCount = 0;
			
			// The threaded variant of the log callback is raised for messages logged from any
			// thread, so logs and exceptions from pool jobs are counted too.
			Application.logMessageReceivedThreaded += this.HandleException;
		}
		
		/// <summary>
		/// Set from the focus and pause callbacks; it is true while the app lacks focus or is
		/// paused.
		/// </summary>
		bool isPaused = false;

		// Update is called once per frame
		void Update()
		{
			
		}
		
		void OnApplicationFocus(bool hasFocus)
		{
			isPaused = !hasFocus;
		}

		void OnApplicationPause(bool pauseStatus)
		{
			isPaused = pauseStatus;
		}
		
		void OnApplicationQuit()
		{
			
		}
		
		/// <summary>
		/// Every message increments MessageCount. Only LogType.Exception also increments
		/// ExceptionCount, so errors and asserts count as messages only.
		/// </summary>
		void HandleException(string condition, string stackTrace, LogType type)
		{
			this.MessageCount++;
			
			if(type == LogType.Exception)
			{
				this.ExceptionCount++;
			}
		}

		/// <summary>
		/// Each queued prefs job reads this when it runs, not when it is queued, so toggling it
		/// still affects jobs that have not run yet.
		/// </summary>
		public bool DoPrefs = false;

#region ThreadedPrefs
		[ContextMenu("Test Threaded Preferences")]
		public void TestThreadedPreferences()
		{
			for(int i=0;i<LoopCount;++i)
			{
				// Copies the loop variable so each closure captures its own value instead of the
				// shared i.
				int current = i;
				STP.QueueWorkItem(()=>{
					if(DoPrefs)
					{
						// Keys run from Special:0 to Special:(LoopCount-1), and each is stored
						// with its own number as the value.
						var key = "Special:" + current;
						System.Console.WriteLine("Insert to preferences:" + key);
						Preferences.Instance.SetString(key,current.ToString());
					}
				});
			}
		}

		[ContextMenu("Test Preferences on pauseresume")]
		public void TestPreferencesPauseResume()
		{
		
		}
#endregion

#region ThreadedStats
		[ContextMenu("Test stats logging")]
		public void TestThreadedStats()
		{
			StatisticsService StatsService = null;
			// When resolution leaves StatsService null, the action logs nothing and queues
			// nothing.
			Mvx.TryResolve<StatisticsService>(out StatsService);
			
			if(StatsService != null)
			{
				Debug.Log("Stats service ok!!");
				for(int i=0;i<LoopCount;++i)
				{
					// LoopCount calls to LogLoadingStart run concurrently on the pool and share
					// one service instance.
					STP.QueueWorkItem(()=>{
						StatsService.LogLoadingStart();
					});
				}	
			}
		}
#endregion
		
		[ContextMenu("Database Ops")]
		public void DBOps()
		{
			SQLite.SQLiteOpenFlags rw = 0;

			// FullMutex opens the connection in serialized mode. Create makes the file if it is
			// missing, which the clone path relies on after its old file is deleted.
			rw = SQLiteOpenFlags.ReadWrite |
				SQLiteOpenFlags.Create |
				SQLiteOpenFlags.FullMutex;

			string dbpath = string.Empty;
			
			dbpath = EvdaFen.IO.StoragePath.Instance.GetSecureDocumentPath("user.db");
			
			// Nothing happens unless user.db already exists in the secure documents folder.
			if(File.Exists(dbpath))
			{
				List<object[]> ret = null;
				
				List<object[]> indexes = new List<object[]>();
				List<object[]> tables = new List<object[]>();
				
				var srcSQLConn = new SQLiteConnection(dbpath,rw,true);
				
				// Each schema row is type, name, sql and tbl_name, so the code below reads column
				// 0 as the type, column 2 as the SQL text and column 3 as the table name.
				ret = srcSQLConn.Query("SELECT type,name,sql,tbl_name FROM sqlite_master UNION SELECT type,name,sql,tbl_name FROM sqlite_temp_master;");

				//Gather the indexes together for special processing later
				for(int i=0;i<ret.Count;++i)
				{
					var val = ret[i];
					// Indexes are held back and run after every CREATE TABLE, because an index
					// statement fails if its table does not yet exist. Automatic indexes of PRIMARY KEY
					// and UNIQUE constraints have no SQL; their CREATE TABLE makes them again.
					if(val[0].ToString() == "index")
					{
						if(val[2] != null)
						{
							indexes.Add(val);
						}
						continue;
					}
					if(val[0].ToString() == "table")
					{
						// sqlite_sequence is skipped because SQLite creates it itself for
						// AUTOINCREMENT tables and rejects a CREATE for that name.
						if(val[3].ToString() != "sqlite_sequence")
						{
							tables.Add(val);
						}
					}
				}
				
				//delete
				dbpath = EvdaFen.IO.StoragePath.Instance.GetSecureDocumentPath("user-clone.db");
				// File.Delete does not throw when the file is absent. Removing any earlier clone
				// keeps the CREATE statements from hitting tables that already exist.
				File.Delete(dbpath);
				
				var destSQLConn = new SQLiteConnection(dbpath,rw,true);
				
				// The whole schema is built in one transaction and committed before any data is
				// copied.
				destSQLConn.BeginTransaction();
				
				//Create the tables first
				for(int i=0;i<tables.Count;++i)
				{
					//Dump out the create tables to another database
					destSQLConn.Execute(tables[i][2].ToString());
				}
				
				for(int i=0;i<indexes.Count;++i)
				{
					destSQLConn.Execute(indexes[i][2].ToString());
				}
				
				destSQLConn.Commit();
				
				List<object[]> columns = null;
				System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
				sw.Start();
				
				// The inserts for all tables share a second transaction, which sw times.
				destSQLConn.BeginTransaction();
				
				for(int i=0;i<tables.Count;++i)
				{
					//First, pull out the columns in the table
					String pti = String.Format("PRAGMA table_info({0});",tables[i][3]);
					columns = srcSQLConn.Query(pti);
					StringBuilder sb = new StringBuilder();
					sb.AppendFormat("INSERT OR REPLACE INTO {0} (",tables[i][3]);
					for(int j=0;j<columns.Count;++j)
					{
						sb.Append(columns[j][1].ToString());
						if(j != (columns.Count-1))
						{
							sb.Append(",");
						}
					}
					sb.Append(") VALUES ");
					
					//Pull out the tables and the data from the table
					String tableq = String.Format("SELECT * from {0};",tables[i][3]);
					
					// columns is reused to hold the table's rows. SELECT * returns cells in
					// declaration order, the same order table_info lists, so the values line up
					// with the header.
					columns = srcSQLConn.Query(tableq);

					//Chunk it up, 500 rows at a time
					if(columns.Count > 0)
					{
						// sb2 gathers the value tuples of the current batch, and sb1 is scratch
						// space for the header plus those tuples at each flush.
						StringBuilder sb1 = new StringBuilder();
						StringBuilder sb2 = new StringBuilder();
						for(int j=0;j<columns.Count;++j)
						{
							// A batch is flushed before row j whenever j is a nonzero multiple of
							// 500. With 1200 rows, rows 0-499 go out at j=500, rows 500-999 at
							// j=1000, and rows 1000-1199 in the final flush.
							if((j%500 == 0) && j != 0)
							{
								sb1.Length = 0;
								sb1.Append(sb);
								sb1.Append(sb2);
								destSQLConn.Execute(sb1.ToString());
								
								sb2.Length = 0;
							}

							// A comma goes before every row except the first of each batch, so
							// rows 0, 500 and 1000 each start a fresh list.
							if((j != 0) && ((j%500) != 0))
							{
								sb2.Append(",");
							}

							var row = columns[j];
							sb2.Append("(");

							for(int k=0;k<row.Length;++k)
							{
								// Every cell is written as a quoted text literal, with embedded
								// quotes doubled (it's becomes 'it''s') and null written as a
								// quoted empty string. The stored type therefore comes from the
								// column's affinity.
								var cell = row[k] == null ? string.Empty : row[k].ToString();
								sb2.Append("'");
								sb2.Append(cell.Replace("'", "''"));
								sb2.Append("'");
								
								if(k != (row.Length-1))
								{
									sb2.Append(",");
								}
							}
							sb2.Append(")");

						}
						// This final flush runs only when the table has rows, so an empty table
						// produces no INSERT.
						sb1.Length = 0;
						sb1.Append(sb);
						sb1.Append(sb2);
						destSQLConn.Execute(sb1.ToString());
					}

				}

				destSQLConn.Commit();

				sw.Stop();
				// The time covers only the data copy, because the schema was created before sw
				// started.
				Debug.Log("Time:" + sw.ElapsedMilliseconds);
			}

		}

		/// <summary>
		/// Row mapping for prefs_key_value, used to read rows out of a damaged database and write
		/// them into a new file.
		/// </summary>
		[Table("prefs_key_value")]
		class PrefsKeyValue : IDataAccessObject
		{
			public PrefsKeyValue()
			{
				StringValue = string.Empty;
			}

			/// <summary>
			/// Key is the primary key, so an OR REPLACE insert with an existing key overwrites that
			/// row instead of adding one.
			/// </summary>
			[PrimaryKey]
			[Column("key")]
			public string Key { get; set; }

			[Column("string_value")]
			public string StringValue { get; set; }

		}
		
		[ContextMenu("Test repair database")]
		public void TestRepairDatabase()
		{
			SQLite.SQLiteOpenFlags rw = 0;

			rw = SQLiteOpenFlags.ReadWrite |
				SQLiteOpenFlags.Create |
				SQLiteOpenFlags.FullMutex;

			string brokenDatabasePath = string.Empty;

			brokenDatabasePath = EvdaFen.IO.StoragePath.Instance.GetSecureDocumentPath("playerPrefs-broken.db");

			if(File.Exists(brokenDatabasePath))
			{
				System.Diagnostics.Stopwatch iterSW = new System.Diagnostics.Stopwatch();
				System.Diagnostics.Stopwatch insertSW = new System.Diagnostics.Stopwatch();
				Debug.Log("It exists!!");

				List<object[]> ret = null;

				var iterableConn = new SQLiteConnection(brokenDatabasePath,rw,false);
				//Check integrity first!!
				ret = iterableConn.Query("PRAGMA integrity_check;");

				bool integrityCheckOk = false;
				List<PrefsKeyValue> validRows = new List<PrefsKeyValue>();
				try
				{
					StringBuilder rowText = new StringBuilder();
					for(int i=0;i<ret.Count;++i)
					{
						var row = ret[i];
						for(int j=0;j<row.Length;++j)
						{
							rowText.Append("IC:" + row[j].ToString());
							rowText.Append("\n");
							// Any cell equal to ok marks the file as sound. Both salvage steps
							// below are then skipped, and the logged timings stay at zero.
							if(row[j].ToString() == "ok")
							{
								integrityCheckOk = true;
							}

						}
					}

					Debug.Log("Ret:\n"+rowText.ToString());
					
					if(!integrityCheckOk)
					{
						iterSW.Start();
						// Rows are pulled one at a time through the table query's enumerator into
						// validRows.
						var tq = iterableConn.Table<PrefsKeyValue>();

						if(tq != null)
						{
							var enumeratedRows = tq.GetEnumerator();

							int i = 0;
							if(enumeratedRows != null)
							{
								while(enumeratedRows.MoveNext())
								{
									i++;
									var prefKVRow = enumeratedRows.Current;
									validRows.Add(prefKVRow);
								}
							}
						}
						iterSW.Stop();
					}
					
					if(!integrityCheckOk)
					{
						insertSW.Start();
						rw = SQLiteOpenFlags.ReadWrite |
							SQLiteOpenFlags.Create |
							SQLiteOpenFlags.FullMutex;

						// Salvaged rows go to a separate playerPrefs-fix.db, and the broken file
						// is only read.
						brokenDatabasePath = EvdaFen.IO.StoragePath.Instance.GetSecureDocumentPath("playerPrefs-fix.db");
						
						
						var writableConn = new SQLiteConnection(brokenDatabasePath,rw,false);
						// CreateTable builds prefs_key_value from PrefsKeyValue's attributes when
						// the table is absent, so the fix file may start out empty.
						writableConn.CreateTable<PrefsKeyValue>();
						
						writableConn.BeginTransaction();
						var fixTableQuery = writableConn.Table<PrefsKeyValue>();
						for(int i=0;i<validRows.Count;++i)
						{
							PrefsKeyValue pkv = null;
							
							pkv = validRows[i];
							
							// With OR REPLACE, running the repair again overwrites keys that are
							// already present instead of failing on the primary key.
							var insertRet = writableConn.Insert(pkv,"OR REPLACE");
						}
						writableConn.Commit();
						writableConn.Close();
						
						insertSW.Stop();
					}

					// Logs the read time and the write time in milliseconds, separated by a colon.
					Debug.Log("Fix time:"+iterSW.ElapsedMilliseconds + ":" + insertSW.ElapsedMilliseconds);
				}
				catch(System.Exception e)
				{

				}
			}
		}


		[ContextMenu("Test TinyInflater")]
		public void TestTinyInflater()
		{
			var sourcedir = "224e1c1e";
			
			sourcedir = "Fucked";
			
			//Get all the files, then load them one by one and then extract everything in that zip
			var bunFiles = Directory.GetFiles(sourcedir,"*.bun");
			
			Debug.Log("Num files:" + bunFiles.Length);

			// Each archive gets a 128 * 1024 = 131072 byte buffer before its entries are read.
			var bufferSize = 128*1024;
			
			int remaining = bunFiles.Length;
			// A single try wraps the whole loop, so the first archive that throws ends the run.
			try
			{
				for(int i=0;i<bunFiles.Length;++i)
				{
					var bunFile = string.Empty;
					
					bunFile = bunFiles[i];

					Console.WriteLine("Doing:" + bunFile);

					// Calling SetLength(0) before each entry discards the previous entry's bytes,
					// so the data is only decompressed and never written to disk.
					var ms = new MemoryStream();

					using(var zipFile = ZipFileFactory.Read(InflateMethod.TinyInflater,bunFile))
					{
						zipFile.BufferSize = bufferSize;
						foreach (var entry in zipFile.Entries)
						{

							ms.SetLength(0);
							
							entry.Extract(ms);
						}
						
					}
					
					remaining--;
					Console.WriteLine("Remaining:" + remaining);

				}
			}
			catch(System.Exception e)
			{
				Debug.Log("Fucked!!!");
			}
		}

		
		
		[ContextMenu("Test FileDownloader Threaded")]
		public void TestDownloaderThreaded()
		{
			// The whole loop is one work item, so the LoopCount downloads run one after another on
			// a single pool thread.
			STP.QueueWorkItem(()=>{

				for(int i=0;i<LoopCount;++i)
				{
					string target = "TestDownload/item-thumbnails-2x-14.bun";
					
					var o = new System.Object();
					
					File.Delete(target);
					
					string URL = EvdaFen.Net.HttpRequest.ServerUrl + "bundles/2.40/06d2a142/item-thumbnails-2x-14.bun";
					
					var fd = FileDownloaderFactory.Create(URL,target,false);
					
					fd.OnError += (IFileDownloader arg1, Exception arg2) => {
						Debug.Log("Exception happened in downloading the file:" + arg2.Message);
					};
					// Completion pulses o to wake the wait below.
					fd.OnComplete += (IFileDownloader obj) => {
						lock(o) System.Threading.Monitor.Pulse(o);
					};
					
					fd.Download();
					
					// The wait is taken only when the state is ordered strictly between Idle and
					// Complete. The state check, the Wait and the Pulse all hold o's lock.
					lock(o) if(fd.State > EvdaFen.Net.FileDownloader.States.Idle && fd.State < EvdaFen.Net.FileDownloader.States.Complete) System.Threading.Monitor.Wait(o);

					// Polls every millisecond until the state is Complete, Failed or Cancelled,
					// the three states treated as final.
					while(fd.State != EvdaFen.Net.FileDownloader.States.Complete &&
						fd.State != EvdaFen.Net.FileDownloader.States.Failed &&
						fd.State != EvdaFen.Net.FileDownloader.States.Cancelled)
					{
						Thread.Sleep(1);
					}
					
					Debug.Log("Done:" + fd.State);
				}
				
			});
		}



		[ContextMenu("Test FileDownloader")]
		public void TestDownloader()
		{
			// Runs on the calling thread. Each round builds a fresh downloader for the same URL
			// and target.
			for(int i=0;i<LoopCount;++i)
			{
				string target = "TestDownload/" + filename;
				
				var o = new System.Object();

				if(DoFileDelete)
				{
					File.Delete(target);
				}
					
				string URL = EvdaFen.Net.HttpRequest.ServerUrl + "bundles/2.40/06d2a142/" + filename;
				
				var fd = FileDownloaderFactory.Create(URL,target,false);
				
				fd.OnError += (IFileDownloader arg1, Exception arg2) => {
					Console.WriteLine("FileDownloader error!!");
					Debug.Log("Exception happened in downloading the file:" + arg2.Message);
				};

				fd.OnProgressChanged +=	(IFileDownloader obj) => {
					Console.WriteLine("FileDownloader progress!!:" + fd.TotalLength + ":" + fd.DownloadedLength);
					Debug.Log("Progress changed:" + fd.DownloadedLength + ":" + fd.TotalLength);
				};
				fd.OnComplete += (IFileDownloader obj) => {
					Console.WriteLine("FileDownloader on complete");
				};
				
				Console.WriteLine("FileDownloader starting the download");
				
				fd.Download();

				Console.WriteLine("FileDownloader waiting");
				
				// The state is logged as soon as Download returns, with no wait in between.
				Debug.Log("Done:" + fd.State);
			}
		}

		/// <summary>
		/// The call that brings counter to zero stamps end and logs the seconds since start. For
		/// example, with 40 files the 40th call logs the batch time. The lock keeps the decrement
		/// and the zero test together.
		/// </summary>
		void DecCounter()
		{
			lock(this.counterlock)
			{
				this.counter-=1;
				
				if(this.counter == 0)
				{
					this.end = DateTime.Now;
					var diff = this.end - this.start;
					Debug.Log("Time:" + diff.TotalSeconds);
				}
			}
		}
		
		/// <summary>
		/// Retries the same download every 100 ms until it completes or fails with an error classed
		/// as fatal, then decrements the batch counter.
		/// </summary>
		void DownloadUrl(string URL, string target)
		{
			int retries = 0;
			
			Exception exception1 = null;
			var errorOut = false;

			while(true)
			{
				
				var fd = FileDownloaderFactory.Create(URL,target,false);

				// Socket, IO and HTTP IO errors leave errorOut false, whether they are thrown
				// directly or wrapped as the inner exception of an
				// HTTPRequestFileDownloaderException. Any other exception sets errorOut.
				fd.OnError += (IFileDownloader arg1, Exception arg2) => {
					exception1 = arg2;
					
					if(arg2 is System.Net.Sockets.SocketException || 
					   arg2 is System.IO.IOException ||
					   arg2 is EvdaFen.Net.FileDownloader.HTTPRequestIOException)
					{
						
					}
					else if(arg2 is EvdaFen.Net.FileDownloader.HTTPRequestFileDownloaderException)
					{
						if(arg2.InnerException is System.Net.Sockets.SocketException || 
						   arg2.InnerException is System.IO.IOException ||
						   arg2.InnerException is EvdaFen.Net.FileDownloader.HTTPRequestIOException)
						{
							
						}
						else
						{
							errorOut = true;
						}
					}
					else
					{
						errorOut = true;
					}
				};

				fd.OnComplete += (IFileDownloader obj) => {
				};
					
				fd.Download();
				
				if(fd.State == EvdaFen.Net.FileDownloader.States.Complete)
				{
					break;
				}
				
				// A failure ends the loop only when errorOut was set. A failure with errorOut
				// still false, or any state other than Complete or Failed, starts another attempt.
				if((fd.State == EvdaFen.Net.FileDownloader.States.Failed) && (errorOut != false))
				{
					break;
				}
				
				retries++;
				
				System.Threading.Thread.Sleep(100);
			}
			this.DecCounter();
		}
		
		/// <summary>
		/// Set by the batch actions and by DecCounter; the difference between them is the logged
		/// batch time.
		/// </summary>
		private DateTime start = DateTime.Now;
		private DateTime end = DateTime.Now;
		

		[ContextMenu("Test Download a lot")]
		public void DownloadAlot()
		{
			var sourcedir = "06d2a142";
			
			var bundleFiles = Directory.GetFiles(sourcedir,"*.bun");
			
			Debug.Log("Num files:" + bundleFiles.Length);

			// counter is set before any job is queued, because a job may finish and call
			// DecCounter before this loop ends.
			this.counter = bundleFiles.Length;
			this.start = DateTime.Now;
			
			// CreateDirectory does nothing if the folder already exists.
			Directory.CreateDirectory("TestDownload");

			for(int i=0;i<bundleFiles.Length;++i)
			{
				// Only the file name is kept and captured per iteration, so each job fetches its
				// own bundle into TestDownload.
				var tguy = Path.GetFileName(bundleFiles[i]);
				STP.QueueWorkItem(()=>{
					var destdirfn = "TestDownload/" + tguy;
					var thisURL = EvdaFen.Net.HttpRequest.ServerUrl + "bundles/2.40/06d2a142/" + tguy;
					DownloadUrl(thisURL,destdirfn);
				});
			}
			
		}
		
		/// <summary>
		/// Number of jobs still outstanding in the current batch; DecCounter decrements it under
		/// counterlock.
		/// </summary>
		int counter = 0;

		/// <summary>
		/// Extracts every entry of the archive into memory to check that it unpacks. A zero-length
		/// file is not opened but still decrements the counter. An exception during extraction is
		/// logged, and DecCounter still runs.
		/// </summary>
		void VerifyZip(string path)
		{

			FileInfo fi = new FileInfo(path);
			
			if(fi.Length > 0)
			{
				int bufferSize = 128 * 1024;
				
				try
				{
					var ms = new System.IO.MemoryStream();
					using(var zipFile = ZipFileFactory.Read(EvdaFen.IO.Compression.InflateMethod.TinyInflater,path))
					{
						// Sleeps 10 ms on every progress event and 2 ms after each entry, which
						// lengthens every verification.
						zipFile.ExtractProgress += (sender, progress) => {
							System.Threading.Thread.Sleep(10);
						};
						zipFile.BufferSize = bufferSize;
						foreach (var entry in zipFile.Entries)
						{
							ms.SetLength(0);
							
							entry.Extract(ms);
							
							System.Threading.Thread.Sleep(2);
						}
					}
				}
				catch(Exception e)
				{
					UnityEngine.Debug.Log("Zip has problem!!!");
				}
			}
			DecCounter();
		}

		[ContextMenu("TestDownloaded Files Threaded")]
		public void TestDownloadedFilesThreaded()
		{
			var sourcedir = "TestDownload";
			
			var bundleFiles = Directory.GetFiles(sourcedir,"*.bun");
			
			Debug.Log("Num files:" + bundleFiles.Length);
			
			// Same protocol as DownloadAlot: each VerifyZip call decrements counter once.
			this.counter = bundleFiles.Length;
			this.start = DateTime.Now;
			
			for(var i=0;i<bundleFiles.Length;++i)
			{
				var tguy = Path.GetFileName(bundleFiles[i]);
				
				STP.QueueWorkItem(()=>{
					var destdirfn = "TestDownload/" + tguy;
					VerifyZip(destdirfn);
				});
			}
		}

		[ContextMenu("TestDownloaded Files")]
		public void TestDownloadedFiles()
		{
			var sourcedir = "TestDownload";
			
			var bundleFiles = Directory.GetFiles(sourcedir,"*.bun");

			Debug.Log("Num files:" + bundleFiles.Length);
			
			for(var i=0;i<bundleFiles.Length;++i)
			{
				var tguy = Path.GetFileName(bundleFiles[i]);
				
				var destdirfn = "TestDownload/" + tguy;
				VerifyZip(destdirfn);
			}

			Debug.Log("Done testing");
		}
		
		[ContextMenu("Verify first zip")]
		public void VerifyFirstZip()
		{
			var sourcedir = "TestDownload";
			
			var bundleFiles = Directory.GetFiles(sourcedir,"*.bun");

			Debug.Log("Num files:" + bundleFiles.Length);
			
			// The bound of 1 means only the first path returned by GetFiles is checked.
			for(var i=0;i<1;++i)
			{
				var tguy = Path.GetFileName(bundleFiles[i]);

				var destdirfn = "TestDownload/" + tguy;
				VerifyZip(destdirfn);
			}

			Debug.Log("Done testing");
		}

		[ContextMenu("WeirdTesting")]
		public void WeirdTesting()
		{
			// Looks up an object tagged DialogCamera and logs only when none is found.
			var dialogCamera = GameObject.FindGameObjectWithTag("DialogCamera");
			
			if(dialogCamera != null)
			{
				
			}
			else
			{
				Debug.Log("Lost it?!?!");
			}
		}
		

		[ContextMenu("Test Stats")]
		public void TestStats()
		{
			var ss = Mvx.Resolve<StatisticsService>();
			
			for(var i=0;i<LoopCount;++i)
			{
				var foo = i;
				// Each job logs one quest number from 4000 to 4000+LoopCount-1, using the
				// per-iteration copy foo.
				STP.QueueWorkItem(()=>{
					ss.LogNewQuestAvailable(4000+foo);
				});
			}
		}

		Dictionary<string,string> TestDict = null;
		
		[ContextMenu("Test Multithreaded dict")]
		public void TestDictionary()
		{
			// A fresh dictionary is created on every run. The add job and the remove job for one
			// key run in no fixed order, so a key can remain if its remove job runs first.
			TestDict = new Dictionary<string, string>();
			
			for(var i =0;i<LoopCount;++i)
			{
				int foo = i;
				STP.QueueWorkItem(()=>{
					TestDict[foo.ToString()] = foo.ToString();
					
					Debug.Log("Added");
				});
				
				STP.QueueWorkItem(()=>{
					if(TestDict.ContainsKey(foo.ToString()))
					{
						TestDict.Remove(foo.ToString());
						Debug.Log("Removed");
					}
				});
			}
			
		}
		
		[ContextMenu("Check Dictionary")]
		public void CheckDictionary()
		{
			// Reports how many keys remain after TestDictionary's jobs have run.
			Debug.Log("Dict count:" + TestDict.Count);
		}
			
	}
}
