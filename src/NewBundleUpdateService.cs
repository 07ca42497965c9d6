/*
 * Keeps local content bundles in step with a remote packing list. It reads three JSON files under
 * a secure document folder: the packing list, a download history that maps bundle or file names to
 * MD5s, and a persisted download queue. It writes the history and queue back as they change.
 * Downloads run as work items on one lazily created SmartThreadPool and zip extraction on another;
 * DownloadAndExtractFiles chains the two so that a successful download queues its extraction.
 * CheckOutdatedBundles compares the history with a bundle info database, chooses per bundle
 * whether to fetch the whole bundle or one file, and pushes those names onto the queue, with
 * initial bundles at the front. It then trims stale names from the history. The history and the
 * queue have separate locks, SaveHistoryLock and QueuedBundleFileInfoLock, because pool threads
 * and callers touch them concurrently.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using EvdaFen.WebService;
using System.IO;
using fastJSON;
using Amib.Threading;
using System.Threading;
using Ionic.Zip;
using System.Diagnostics;
using EvdaFen.Net.FileDownloader;
using EvdaFen.Diagnostics;
using EvdaFen.IO;

public class NewBundleUpdateService {
	/// <summary>
	/// None is never loaded from the queue file, and it is what GetEnqueueBundleFileState returns
	/// for a name that is not queued.
	/// </summary>
	public enum BundleQueueState {
		Outdated,
		None,
		New,
		Downloading
	}

	/// <summary>
	/// Read only when a pool is first created, so changing it later does not resize a pool that
	/// already exists; it caps both the download pool and the extract pool.
	/// </summary>
	public static int MaxWorkerThread = 2;

	Amib.Threading.SmartThreadPool _DownloadStp;
	Amib.Threading.SmartThreadPool _ExtractStp;

	string _SecureDocumentPath = "LocalData/SecureDocuments";
	string _StreamingAssetsPath = string.Empty;
	/// <summary>
	/// (1024 * 32) &lt;&lt; 2 = 32768 * 4 = 131072 bytes, applied as the buffer size of each zip
	/// opened by ExtractFile.
	/// </summary>
	public int ZipBufferSize = (1024 * 32) << 2; // 128kb

	/// <summary>
	/// Folders already created or found for downloads, so later downloads into the same folder skip
	/// the file system check; guarded by DownloadFolderDictLock so concurrent calls do not race on
	/// it.
	/// </summary>
	Dictionary<string, bool> DownloadFolderCreated = new Dictionary<string, bool>();
	object DownloadFolderDictLock = new object();
	Dictionary<string, string> BundleHistoryDict = new Dictionary<string, string>();  //key: bundle name, value: download bundle md5
	
	// lock flag for the history file save
	object SaveHistoryLock = new object();
	// list for define if the tag is downloaded
	public EvdaFen.WebService.BundleUpdateProgressState CheckForUpdateState;
	/// <summary>
	/// Tags whose bundles were all found in the history. IsBundleDownloadedByTag adds to it and
	/// nothing in this class removes entries, so a cached tag keeps reporting true even after
	/// CleanUpHistory drops its bundles.
	/// </summary>
	List<string> DownloadedTagList = new List<string>();

	public string VersionHash = string.Empty;
	public string BaseUrl = string.Empty;
	public Dictionary<string, BundleFileInfo> BundleInfoList = new Dictionary<string, BundleFileInfo>();
	public Dictionary<string, List<string>> BundleTagList = new Dictionary<string, List<string>>();

	public List<BundleInfo> InitialBundleList = new List<BundleInfo>();
	/// <summary>
	/// Queue keyed by bundle name or single file name. EnqueueInitialBundleFile swaps in a new
	/// dictionary instance, so read it only under QueuedBundleFileInfoLock.
	/// </summary>
	Dictionary<string, BundleQueueState> QueuedBundleFileInfo = new Dictionary<string, BundleQueueState>();
	object QueuedBundleFileInfoLock = new object();

	/// <summary>
	/// Both flags start true, and only CheckOutdatedBundles sets them to false when it finds work
	/// to queue; nothing here sets them back.
	/// </summary>
	public bool IsInitialBundleDownloaded = true;
	public long InitialBundleSize;
	public bool IsOutdatedBundleDownloaded = true;
	long Size;
	public bool IsPackingListValid;

	// the attemps of how many time we fail on re-download
	int attemps = 0;
	
	// need to update history list
	Dictionary<string, string> NeedToSaveHistory = new Dictionary<string, string>();
	List<string> NeedToRemoveHistory = new List<string>();

	public long OutdatedBundleSize;

	private Amib.Threading.SmartThreadPool DownloadStp
	{
		get {
			// Created on first access, with the exception delegate sending work item exceptions to
			// the Unity log.
			if(_DownloadStp == null) {
				Amib.Threading.STPStartInfo stpStartInfo = new Amib.Threading.STPStartInfo();
				// set idle to 10000
				stpStartInfo.IdleTimeout = 10000;
				// set max working thread to limit number
				stpStartInfo.MaxWorkerThreads = MaxWorkerThread;
				// at least keep one working thread alive
				stpStartInfo.MinWorkerThreads = 1;
				stpStartInfo.WorkItemPriority = WorkItemPriority.AboveNormal;
				stpStartInfo.ThreadPriority = System.Threading.ThreadPriority.AboveNormal;
				
				_DownloadStp = new Amib.Threading.SmartThreadPool(stpStartInfo);
				_DownloadStp.ExceptionDelegate += UnityEngine.Debug.LogException;
			}
			return _DownloadStp;
		}
	}
	
	
	private Amib.Threading.SmartThreadPool ExtractStp
	{
		get {
			if(_ExtractStp == null) {
				Amib.Threading.STPStartInfo stpStartInfo = new Amib.Threading.STPStartInfo();
				// set idle to 10000
				stpStartInfo.IdleTimeout = 10000;
				// set max working thread to limit number
				stpStartInfo.MaxWorkerThreads = MaxWorkerThread;
				// at least keep one working thread alive
				stpStartInfo.MinWorkerThreads = 1;
				stpStartInfo.WorkItemPriority = WorkItemPriority.AboveNormal;
				stpStartInfo.ThreadPriority = System.Threading.ThreadPriority.AboveNormal;
				
				_ExtractStp = new Amib.Threading.SmartThreadPool(stpStartInfo);
				_ExtractStp.ExceptionDelegate += UnityEngine.Debug.LogException;
			}
			return _ExtractStp;
		}
	}
	
	/// <summary>
	/// Both getters create their pool on first access, so calling this before any download creates
	/// each pool and then shuts it down. The extract pool is shut first, and an exception there
	/// skips the download pool.
	/// </summary>
	public void ShutDownThreadPools() {
		try {
			ExtractStp.Shutdown();
			DownloadStp.Shutdown();
		}
		catch(Exception exc) {
			UnityEngine.Debug.Log("shutdown thread pools has exception!");
			UnityEngine.Debug.LogException(exc);
		}
	}
	
	/// <summary>
	/// Constructor
	/// </summary>
	public NewBundleUpdateService(string secureDocumentPath= "",string streamingAssetsPath = "") {
		// When a secure path is given, a '/' is appended and the streaming assets path is used as
		// passed, even if empty. Otherwise both stay under LocalData/SecureDocuments, with
		// StreamingAssets inside it.
		if(!string.IsNullOrEmpty(secureDocumentPath))
		{
			this._SecureDocumentPath = secureDocumentPath + "/";
			this._StreamingAssetsPath = streamingAssetsPath;
		}
		else
		{
			this._StreamingAssetsPath = Path.Combine (this._SecureDocumentPath, "StreamingAssets");
		}

		// Order matters: SetPackingList reads the packing list and may set up the bundle info
		// database, then the history and queue are loaded. File.ReadAllText throws when the
		// packing-list file is absent, so that file must exist before construction.
		SetPackingList();

		SetBundleHistory();
		SetQueuedBundleFileInfo();
	}

	private string BundleInfoDbFilePath {
		get{
			// With an empty streaming assets path, Path.Combine returns just bundle_info.db, a
			// path relative to the working directory.
			return Path.Combine (_StreamingAssetsPath, BundleInfoDbName);
		}
	}
	
	private string _Platform {
		get{ 
			return "ggl";
		}
	}
	
	private string _TextureQualities {
		get{ 
			return "hd_pvretc1";
		}
	}

	private const string BundleInfoDbName = "bundle_info.db";

	/// <summary>
	/// Each file name embeds the fixed platform and quality strings, giving for example
	/// bundle-queue.default.default.ggl-hd_pvretc1-2x.json.
	/// </summary>
	private string _BundleQueueFileName { // 下載佇列
		get{ 
			return string.Format("bundle-queue.default.default.{0}-{1}-2x.json", _Platform, _TextureQualities);
		}
	}
	
	private string _BundleHistoryFileName { // Bundle歷史資料
		get{ 
			return string.Format("bundle-history.default.general.{0}-{1}-2x.json", _Platform, _TextureQualities);
		}
	}
	
	private string FilePath 
	{
		get{
			string filename = string.Format("bundle-package.default.general.{0}-{1}-2x.json", _Platform, _TextureQualities);
			return System.IO.Path.Combine(this._SecureDocumentPath, filename);
		}
	}

	/// <summary>
	/// Extraction is queued only from the download's success callback, so callback reports the
	/// extraction result, or false if the download failed. The returned downloader comes back
	/// before the download finishes.
	/// </summary>
	public HTTPRequestFileDownloader DownloadAndExtractFiles(string url, string downloadPath, string targetPath, Action<bool> callback) {
		return DownloadFile(url, downloadPath, (bool downloadStatus) => {
			if(downloadStatus) {
				ExtractFile(downloadPath, targetPath, callback);
			}
			else if(callback != null){
				callback(false);
			}
		});
	}

	public HTTPRequestFileDownloader DownloadFile(string url, string downloadPath, Action<bool> callback) {
		string folder = Path.GetDirectoryName(downloadPath);

		// Each target folder is created once per instance under the lock. If creation fails,
		// callback gets false and no downloader is returned.
		lock(DownloadFolderDictLock) {
			if(DownloadFolderCreated.ContainsKey(folder) == false) {
				try {
					if(Directory.Exists(folder) == false) {
						Directory.CreateDirectory(folder);
					}
					DownloadFolderCreated.Add(folder, true);
				}
				catch(Exception exc) {
					callback(false);
					UnityEngine.Debug.LogException(exc);
					return null;
				}
			}
	    }

		// Set by OnError and read by OnComplete, so a completion raised after an error still
		// reports false.
		bool Error = false;

		HTTPRequestFileDownloader http = new HTTPRequestFileDownloader(url, string.Empty);
		http.BufferSize = 8192;
		
		http.OnBeforeStart += (EvdaFen.Net.FileDownloader.IFileDownloader theObj)=> {
			// The output file is opened only when the download starts, with FileShare.None so
			// nothing else can open it meanwhile; OnComplete and OnError both close it.
			FileStream stream = new FileStream(downloadPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
			http.OutputStream = stream;
		};
		
		http.OnComplete += (EvdaFen.Net.FileDownloader.IFileDownloader theobj) => {
			theobj.OutputStream.Close();
			if(!Error) {
                if (callback != null)
					callback(true);
			}
			else if (callback != null)
				callback(false);
			http.Close();
		};

		http.OnError += (EvdaFen.Net.FileDownloader.IFileDownloader theobj, Exception exc) => {
			UnityEngine.Debug.LogError(exc.Message);
			if(exc.InnerException != null) {
				UnityEngine.Debug.LogError(exc.InnerException.Message);
			}
			theobj.OutputStream.Close();
			Error = true;
			if (callback != null)
				callback(false);
			http.Close();
		};
		
		http.OnProgressChanged += (EvdaFen.Net.FileDownloader.IFileDownloader theobj) => {};

		// The download itself runs on the download pool. This method returns at once, and results
		// arrive only through the handlers above.
		IWorkItemResult result = DownloadStp.QueueWorkItem(()=> {
			http.Download();
		});
		
		return http;
	}

	public void ExtractFile(string sourcePath, string targetPath, Action<bool> callback) {
            // Extraction runs as a work item on the extract pool, so callback is invoked on a pool
            // thread.
            ExtractStp.QueueWorkItem (() => {
				try {
					bool isError = false;

					using (ZipFile zip = ZipFile.Read(sourcePath)) {
						#region set optimize option for extracting zip file
						zip.BufferSize = ZipBufferSize;
						// A threshold of -1 turns off DotNetZip's parallel deflate.
						zip.ParallelDeflateThreshold = -1;
						#endregion

						// A failing entry is logged and sets isError, but the loop goes on. The
						// remaining entries are still written, and the callback reports false at
						// the end.
						foreach (ZipEntry entry in zip.Entries) {
							try {
								string contentFilePath = Path.Combine(targetPath, entry.FileName);
								// An entry such as ../x resolves outside targetPath; it is
								// rejected through the per-entry catch instead of being written.
								if(!IsPathInsideFolder(targetPath, contentFilePath))
									throw new IOException("Zip entry is outside of the target folder: " + entry.FileName);
								if(entry.IsDirectory) {
									Directory.CreateDirectory(contentFilePath);
									continue;
								}
								string contentFileFolder = Path.GetDirectoryName(contentFilePath);

								if(!Directory.Exists(contentFileFolder))
									Directory.CreateDirectory(contentFileFolder);

								// FileMode.Create truncates an existing file, so extracting over
								// an older copy replaces it entirely.
								FileStream fs = File.Open(contentFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
								entry.Extract(fs);

								fs.Close();
							}
							catch(Exception exc) {
								isError = true;
								UnityEngine.Debug.LogException(exc);
							}
						}
					}

					// clean up the zip file
					if ((File.GetAttributes(sourcePath) & FileAttributes.ReadOnly) > 0) {
						// The zip is deleted whether or not entries failed. The read-only
						// attribute is cleared first because File.Delete fails on a read-only
						// file.
						File.SetAttributes(sourcePath, FileAttributes.Normal);
					}
					File.Delete(sourcePath);

					if(!isError) {
						if(callback != null)
							callback(true);
					}
					else if(callback != null) {
						callback(false);
					}
				}
				catch(Exception) 
				{

					// A failure outside the per-entry handling, such as an unreadable zip, records
					// the source path as a breadcrumb, reports false and still deletes the
					// download.
					EvdaFenCrashReporter.Instance.LogBreadCrumbs("sourcePath:"+sourcePath);

					if (callback != null)
						callback (false);
					// clean up the zip file
					File.Delete (sourcePath);

				}
            
		    });
	}

	/// <summary>
	/// Both paths are made absolute, and the root gets a trailing separator before the prefix test.
	/// With base /data/out, /data/out/a.png passes, while /data/outside/a.png and /data/a.png fail.
	/// The ordinal comparison is case-sensitive, and an empty base means the current directory.
	/// </summary>
	private static bool IsPathInsideFolder(string baseFolder, string path) {
		string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
		if(!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
			root += Path.DirectorySeparatorChar;
		string full = Path.GetFullPath(path);
		return full.StartsWith(root, StringComparison.Ordinal);
	}

	/// <summary>
	/// 下載歷史是否正確
	/// </summary>
	public void SetBundleHistory() {
		// Loads the history JSON into BundleHistoryDict, creating the file first if it is missing.
		// HistorySave rewrites the file whole, so text that does not end in '}' is treated as a
		// cut-off write and patched before parsing.
		string filePath = _SecureDocumentPath;
		string fullPath = Path.Combine(filePath, _BundleHistoryFileName);

		bool isValid = false;

		if(File.Exists(fullPath) == false) {
			using(StreamWriter sw = File.CreateText(fullPath)) {
                sw.Write(JSON.ToJSON(""));
                sw.Dispose();
            }
        }
        string json = File.ReadAllText(fullPath);

		// Walking back from the last line, lines without exactly four quote marks (one full
		// "name":"md5" pair) are stripped, stopping at the first full pair. One more character is
		// then dropped and '}' appended. A last line like "b":"12 has three quotes and is removed.
		// A file of one line is left as is.
		if(!isValid && !json.EndsWith("}")) {
			string[] lines = File.ReadAllLines(fullPath);
            if (lines.LongLength > 1) {
				string thirdLast = lines[lines.LongLength-1];
				if(thirdLast.Count(x => x.Equals('"')) != 4) {
					for(long i = lines.LongLength-1; i >= 0; i--) {
						string line = lines[i];
						if(line.Count(x => x.Equals('"')) == 4) {
							break;
						}
						json = json.Remove(json.Length-line.Length);
					}
				}
				json = json.Remove(json.Length-1);
				json += "}"; // append }
			}
		}



		Hashtable packingList = new Hashtable();;
		// handle json file parsing exception
		try {
            // A parse exception is logged and leaves the empty table, so the history starts empty.
            // A result that is not a Hashtable becomes null and is skipped by the check below.
            packingList = JSON.Parse(json) as Hashtable;
		}
		catch(Exception exc) {
			UnityEngine.Debug.LogException(exc);	
		}


		if(packingList != null) {
			foreach(var key in packingList.Keys)
			{
				if(!BundleHistoryDict.ContainsKey(key.ToString()))
				{
					BundleHistoryDict.Add(key.ToString(), packingList[key].ToString());
				}
				else
					UnityEngine.Debug.LogError("why have same key in bundle history!?");
			}
		}
	}

	/// <summary>
	/// check if the input is already in the download history(BundleHistoryDict)
	/// </summary>
	/// <param name="fileName">fileName</param>
	public bool IsBundleDownloadedByBundleInfo(string fileName){
		// Checks only the in-memory history, so a name counts as downloaded once SaveToHistory has
		// run, whether or not its file write succeeded.
		bool returnValue = true;
		lock(SaveHistoryLock) {
			if (!BundleHistoryDict.ContainsKey (fileName)) {
				returnValue = false;
			} 
		}
		return returnValue;
	}

	/// <summary>
	/// check if the input tags are already downloaded or not
	/// </summary>
	/// <returns><c>true</c>, if bundle downloaded by tags was ised, <c>false</c> otherwise.</returns>
	/// <param name="tags">Tags.</param>
	public bool IsBundleDownloadedByTags(List<string> tags){
		bool returnValue = true;
		// Stops at the first tag that is not fully downloaded; an empty list returns true.
		for (int i = 0; i < tags.Count; i++) {
			string tag = tags [i];
			if (!IsBundleDownloadedByTag (tag)) {
				return false;
			}
		}
		return returnValue;
	}

	/// <summary>
	/// check if the bundles which have this tag are already downloaded
	/// </summary>
	/// <param name="tag">Tag.</param>
	public bool IsBundleDownloadedByTag(string tag){
		bool returnValue = true;
		lock(SaveHistoryLock) {

			// A cached tag returns at once with no database query; the lock covers both the cache
			// and the history reads.
			if (DownloadedTagList.Contains (tag)) {
				return returnValue;
			}
			List<BundleInfo> bundlesWithTag = BundleInfoDB.Instance.GetBundleInfosByTags (tag);
			// A tag with no bundles in the database counts as downloaded but is not cached. For a
			// tag with three bundles, two of them in the history, the result is false and nothing
			// is cached; once all three are present, the tag is added to DownloadedTagList.
			if (bundlesWithTag.Count > 0) {
				for (int i = 0; i < bundlesWithTag.Count; i++) {
					BundleInfo bundleInfo = bundlesWithTag [i];
					if (!BundleHistoryDict.ContainsKey (bundleInfo.FileName)) {
						return false;
					}
				}
				DownloadedTagList.Add (tag);
			} else {
				//should not go here
				return returnValue;
			}
		}

		return returnValue;
	}

	/// <summary>
	/// Saves to history.
	/// </summary>
	/// <param name="bundleName">Bundle name.</param>
	/// <param name="md5">Md5.</param>
	public void SaveToHistory(string bundleName, string md5, bool autoSave = true) {
		// Adds or overwrites the MD5 for the name. With autoSave, the whole history file is
		// rewritten while the lock is still held, so concurrent saves cannot interleave their
		// writes.
		lock(SaveHistoryLock) {
			if(BundleHistoryDict.ContainsKey(bundleName)) {
				BundleHistoryDict[bundleName] = md5;
			}
			else {
				BundleHistoryDict.Add(bundleName, md5);
			}
			if(autoSave) {
				HistorySave();
			}
		}
	}
	
	/// <summary>
	/// Saves the history.
	/// </summary>
	public void SaveHistory() {
		lock(SaveHistoryLock) {
			HistorySave();
		}
	}
	
	/// <summary>
	/// Historys the save.
	/// </summary>
	private void HistorySave() {
	    // Callers must hold SaveHistoryLock, as SaveToHistory and SaveHistory do. A failed write
	    // is only logged, leaving memory and file apart until the next successful save.
	    try {
	        string filePath = Path.Combine(_SecureDocumentPath, _BundleHistoryFileName);
	        string json = JSON.ToJSON(BundleHistoryDict);
			using (var writer = System.IO.File.CreateText(filePath)) {
				writer.Write(json);
			}
		} catch (Exception exc) {
            UnityEngine.Debug.LogError("Exception while saving the bundle history file!!!" + exc.Message);
			UnityEngine.Debug.LogException(exc);
		}
	}



	/// <summary>
	/// get packingList details from file
	/// </summary>
	public void SetPackingList() {
		string filePath = this._SecureDocumentPath;

		string json = File.ReadAllText(FilePath);

		object packingList = JSON.Parse(json);
		// Only SetPackingList_1 is applied here, so loading from disk sets the version hash, base
		// URL and initial size but not Size or IsPackingListValid.
		SetPackingList_1(packingList as Hashtable, false);

        // The database is set up here only when its file is already on disk; otherwise it stays
        // unset until SetBundleInfoDb succeeds.
        if (File.Exists(BundleInfoDbFilePath))
        {
            BundleInfoDB.Instance.SetupBundleInfoDb(BundleInfoDbFilePath);
        }
	}

	/// <summary>
	/// download the bundle info db and set it up
	/// </summary>
	public void SetBundleInfoDb(string bundleInfoDbPath, System.Action<bool> callback) {

		// The archive is saved as TemporaryPath/VersionHash/bundleInfoDbPath, so VersionHash and
		// BaseUrl must already be set from the packing list. After a successful extraction the
		// database is opened from BundleInfoDbFilePath, and callback gets the combined result.
		string tarFilePath = EvdaFen.IO.StoragePath.Instance.TemporaryPath + '/' + VersionHash + '/' + bundleInfoDbPath;
		string url = BaseUrl + bundleInfoDbPath;

		// 下載第一包
		DownloadAndExtractFiles(BaseUrl + bundleInfoDbPath, tarFilePath, EvdaFen.IO.StoragePath.Instance.StreamingAssetsPath, (bool success) => {
			
			if(success) {
				BundleInfoDB.Instance.SetupBundleInfoDb(BundleInfoDbFilePath);
			}
			callback(success);
		});
	}

	public void SetPackingList_1(Hashtable packingList = null, bool autoSave = false) {
		// Both version_hash and base_url must be present or nothing changes. A missing
		// initial_file_size reads as null from the Hashtable and gives 0, while a present one that
		// is not a whole number makes Convert.ToInt64 throw.
		if(packingList != null && packingList.ContainsKey ("version_hash") && packingList.ContainsKey ("base_url")) {
			VersionHash = packingList["version_hash"] != null ? packingList["version_hash"].ToString() : string.Empty;
			BaseUrl = packingList["base_url"] != null ? packingList["base_url"].ToString() : string.Empty;
			InitialBundleSize =  packingList["initial_file_size"] != null ? Convert.ToInt64(packingList["initial_file_size"].ToString()) : 0;
			// The written table comes from GetPackingList, which holds size but not
			// initial_file_size, so a file written here reloads with InitialBundleSize 0.
			if(autoSave) {
				using(StreamWriter sw = File.CreateText(FilePath)) {
					sw.Write(JSON.ToJSON(GetPackingList()));
				}
			}
		}
	}
	
	public void SetPackingList(Hashtable packingList, bool autoSave = false) {
		ArrayList files = new ArrayList ();
		string md5Hash = string.Empty;
		// The version hash and base URL are applied whenever both keys exist. The list counts as
		// valid only when size and files are present too.
		if(packingList != null && packingList.ContainsKey ("version_hash") && packingList.ContainsKey ("base_url")) {
			try {
				VersionHash = packingList["version_hash"] != null ? packingList["version_hash"].ToString() : string.Empty;
				BaseUrl = packingList["base_url"] != null ? packingList["base_url"].ToString() : string.Empty;

				if(packingList.ContainsKey ("size") && packingList.ContainsKey ("files")) {
					if(string.IsNullOrEmpty(md5Hash) == false) {
						var temp = md5Hash;
					}
					Size = Convert.ToInt64(packingList["size"]);
					// IsPackingListValid is only ever set to true, so a later incomplete list
					// leaves an earlier true in place and can still be autosaved.
					IsPackingListValid = true;
				}
			}
			catch(Exception exc) {
				UnityEngine.Debug.LogException(exc);
			}
		}
		
		if(IsPackingListValid) {
			// if we have new version, just rewrite the old one
			if(autoSave)
			{
				using(StreamWriter sw = File.CreateText(FilePath)) {
					sw.Write(JSON.ToJSON(GetPackingList()));
				}
			}
		}
	}
	
	/// <summary>
	/// 取得PackingList
	/// </summary>
	private Hashtable GetPackingList() {
		var packingList = new Hashtable();
		packingList.Add("version_hash", VersionHash);
		packingList.Add ("base_url", BaseUrl);
		packingList.Add("size", Size);
		return packingList;
	}


	/// <summary>
	/// Gets all tags in remote bundle files
	/// </summary>
	public List<string> GetAllTags() {
		// Collects each distinct tag once, in first-seen order. Null entries are skipped, and an
		// empty BundleInfoList gives an empty list.
		List<string> retList = new List<string> ();

		if(BundleInfoList.Values.Count > 0) 
		{
			BundleFileInfo[] BundleInfoArray = null;
			BundleInfoArray = new BundleFileInfo[BundleInfoList.Values.Count];
			BundleInfoList.Values.CopyTo(BundleInfoArray, 0);

			foreach (BundleFileInfo bundleFileInfo in BundleInfoArray) {
				if(bundleFileInfo == null) { // should not happen
					continue;
				}
				foreach(string tag in bundleFileInfo.Tags) {
					if(retList.Contains (tag) == false) {
						retList.Add (tag);
					}
				}
			}
		}
		return retList;
	}

	/// <summary>
	/// Replaces the queue without taking QueuedBundleFileInfoLock; the constructor calls it before
	/// any other member runs. A missing file is created empty and the queue starts empty.
	/// </summary>
	public void SetQueuedBundleFileInfo() {
		string filePath = _SecureDocumentPath;
		string fullPath =  System.IO.Path.Combine(filePath, _BundleQueueFileName);
		QueuedBundleFileInfo = new Dictionary<string, BundleQueueState>();
		if(!File.Exists(fullPath)) {
			File.Create (fullPath).Close();
			return;
		}
		
		string json = File.ReadAllText(fullPath);
		Hashtable packingList = JSON.Parse(json) as Hashtable;
		if(packingList != null) {
			foreach(var key in packingList.Keys) {
				// Values are matched by enum name, and any other text, including None, loads as
				// New. For {"a.zip":"Downloading","b.zip":"x"}, a.zip loads as Downloading and
				// b.zip as New.
				BundleQueueState status = BundleQueueState.New;
				if(packingList[key].ToString() == BundleQueueState.New.ToString()) {
					status = BundleQueueState.New;
				}
				else if(packingList[key].ToString() == BundleQueueState.Downloading.ToString()) {
					status = BundleQueueState.Downloading;
				}
				else if(packingList[key].ToString() == BundleQueueState.Outdated.ToString()) {
					status = BundleQueueState.Outdated;
				}
				QueuedBundleFileInfo.Add(key.ToString(), status);
			}
		}

	}
	
	public Dictionary<string, BundleQueueState> GetQueuedBundleDict() {
		// Returns a copy taken under the lock, so callers can enumerate it while other threads
		// enqueue or remove names.
		lock(QueuedBundleFileInfoLock) {
			return new Dictionary<string, BundleQueueState> (QueuedBundleFileInfo);
		}
	}
	
	public void EnqueueBundleFile(string bundleFileName, BundleQueueState bundleState, bool autoSave = false) {
		lock(QueuedBundleFileInfoLock) {
			// A name already queued keeps its existing state, and the file is saved only when
			// something was added.
			if(QueuedBundleFileInfo.ContainsKey(bundleFileName) == false) {
				QueuedBundleFileInfo.Add(bundleFileName, bundleState);
				if(autoSave) {
					SaveDownloadQueueFile();
				}
			}
		}
	}
	
	public void RemoveFromQueue(string bundleName, bool autoSave = false) {
		lock(QueuedBundleFileInfoLock) {
			if(QueuedBundleFileInfo.ContainsKey(bundleName)) {
				QueuedBundleFileInfo.Remove(bundleName);
			}
			// With autoSave, the queue file is rewritten even when the name was not queued.
			if(autoSave) {
				SaveDownloadQueueFile();
			}
		}
	}
	
	/// <summary>
	/// Every caller in this class holds QueuedBundleFileInfoLock, so the dictionary cannot change
	/// while it is serialized. A successful write resets attemps; a failure is only logged.
	/// </summary>
	private void SaveDownloadQueueFile() {
		try {
			string filePath = Path.Combine(_SecureDocumentPath, _BundleQueueFileName);
			string json = JSON.ToJSON(QueuedBundleFileInfo);
			using (var writer = System.IO.File.CreateText(filePath)) {
				writer.Write(json);
			}
			attemps = 0;
		} catch (Exception exc) {
			UnityEngine.Debug.LogError("Exception while save the bundle queue file!!!");
			UnityEngine.Debug.LogException(exc);
		}
	}

	/// <summary>
	/// check if the existed bundle files are outdated and need to be updated
	/// </summary>
	public void CheckOutdatedBundles() {
		
		Stopwatch sw = new Stopwatch();
		sw.Start();


		// errorMsg records how far the check got, so the log after an exception shows whether it
		// failed in the initial-bundle pass or after it.
		string errorMsg = "start check and download outdated bundle";

		try {
			List<string> processedBundleNames = new List<string>();

			// for new initial.zip
			List<BundleInfo> initialBundleInfoInDb = BundleInfoDB.Instance.GetBundleInfosByTags("initial-bundle");
			// First pass: an initial-bundle file counts as pending when the queue holds its file
			// or bundle name. Otherwise, a missing history entry or a changed MD5 puts the chosen
			// zip name at the front of the queue and saves the queue at once.
			for (int i = 0; i < initialBundleInfoInDb.Count; i++)
			{
				BundleInfo initialBundleInfo = initialBundleInfoInDb[i];
				
				if(QueuedBundleFileInfo.ContainsKey (initialBundleInfo.FileName) ||
				   QueuedBundleFileInfo.ContainsKey (initialBundleInfo.BundleName)) {
					IsInitialBundleDownloaded = false;
					continue;
				}
				
				if(!BundleHistoryDict.ContainsKey(initialBundleInfo.FileName))
				{
					// An empty name means the bundle is already queued or no file differs, so
					// nothing is queued and the flag is left alone.
					string bundleZipName = GetOutdatedBundleZipName(initialBundleInfo.BundleName, initialBundleInfo.FileName);
					if(!string.IsNullOrEmpty(bundleZipName))
					{
						this.EnqueueInitialBundleFile(bundleZipName, BundleQueueState.Outdated, true);
						if(!processedBundleNames.Contains(bundleZipName)) {
							processedBundleNames.Add(bundleZipName);
						}
						IsInitialBundleDownloaded = false;
					}
				}
				else if(BundleHistoryDict[initialBundleInfo.FileName] != initialBundleInfo.FileMd5)
				{
					string bundleZipName = GetOutdatedBundleZipName(initialBundleInfo.BundleName, initialBundleInfo.FileName);
					if(!string.IsNullOrEmpty(bundleZipName))
					{
						this.EnqueueInitialBundleFile(bundleZipName, BundleQueueState.Outdated, true);
						if(!processedBundleNames.Contains(bundleZipName)) {
							processedBundleNames.Add(bundleZipName);
						}
						IsInitialBundleDownloaded = false;
					}
				}
			}
			
			errorMsg = "complete check and download outdated bundle";
			
			//////////////////////////////////////////////////////////////////////
			// based on history, check if any bundles/bundlefiles are outdated
			if (BundleHistoryDict.Count > 0) {
				// The second pass works on a snapshot copied under the lock, so SaveToHistory on
				// other threads cannot change it during enumeration. The database splits the
				// history names into bundle-name and file-name matches.
				Dictionary<string, BundleInfo> bundleInfoDict, bundleFileInfoDict;
				Dictionary<string, string> historySnapshot;
				lock(SaveHistoryLock) {
					historySnapshot = new Dictionary<string, string>(BundleHistoryDict);
				}
				// use bundle info db to get bundle/bundle file info based on the file names in bundle history
				BundleInfoDB.Instance.GetBundleInfosByNameList(historySnapshot.Keys.ToArray(), out bundleInfoDict, out bundleFileInfoDict);

				foreach (KeyValuePair<string, string> historyRow in historySnapshot) {
					// the name in bundle history is Bundle.Name
					if (bundleInfoDict.ContainsKey(historyRow.Key)) {
						BundleInfo bundleInfo = bundleInfoDict[historyRow.Key];

						// A whole bundle whose MD5 changed is queued under its bundle name without
						// saving yet, its size is added to OutdatedBundleSize, and its history
						// entry is marked for removal. OutdatedBundleSize adds up across calls,
						// and nothing here resets it.
						if (bundleInfo.BundleMd5 != historyRow.Value) {
							this.EnqueueBundleFile(historyRow.Key, BundleQueueState.Outdated);
							IsOutdatedBundleDownloaded = false;
							OutdatedBundleSize += Convert.ToInt64(bundleInfo.BundleSize);
							processedBundleNames.Add(historyRow.Key);
							if(!NeedToRemoveHistory.Contains(historyRow.Key)) {
								NeedToRemoveHistory.Add(historyRow.Key);
							}
                        }
					}
					// the name in bundle history is Bundle.BundleFile.Name
					else if (bundleFileInfoDict.ContainsKey(historyRow.Key)) {
						BundleInfo bundleFileInfo = bundleFileInfoDict[historyRow.Key];
						// A file entry counts only when the database knows it (id above 0) and its
						// MD5 changed. If its bundle or the file itself is already queued, that
						// existing entry covers it.
						if (bundleFileInfo.BundleInfoId > 0 && bundleFileInfo.FileMd5 != historyRow.Value) {
							if(GetEnqueueBundleFileState(bundleFileInfo.BundleName) != BundleQueueState.None ||
							   GetEnqueueBundleFileState(bundleFileInfo.FileName) != BundleQueueState.None) {
								continue; //連同的outdated bundle部分傳入應該已經有處理過或是準備要處理的
							}

							// processedBundleNames makes each chosen name add to the size once,
							// using the bundle size when the bundle is chosen and the file size
							// otherwise. When two changed files resolve to one bundle, the second
							// is skipped by the queue check above, so BundleSize is added once.
							string outdatedBundleZipName = GetOutdatedBundleZipName(bundleFileInfo.BundleName, bundleFileInfo.FileName);
							if(outdatedBundleZipName != null) {
								this.EnqueueBundleFile(outdatedBundleZipName, BundleQueueState.Outdated, false);
								IsOutdatedBundleDownloaded = false;
								if(!processedBundleNames.Contains(outdatedBundleZipName)) {
									processedBundleNames.Add(outdatedBundleZipName);
									if(outdatedBundleZipName == bundleFileInfo.BundleName) {
										OutdatedBundleSize += Convert.ToInt64(bundleFileInfo.BundleSize);
									}
									else {
										OutdatedBundleSize += Convert.ToInt64(bundleFileInfo.FileSize);
									}
									IsOutdatedBundleDownloaded = false;
								}
                            }
						}
					}
				}

				// The second pass enqueues without saving, so the queue file is written once here,
				// under its lock, before the history is trimmed.
				lock(QueuedBundleFileInfoLock) {
					SaveDownloadQueueFile();
				}
                CleanUpHistory();
			}
			sw.Stop();
		}
		catch(Exception exc) {
			UnityEngine.Debug.Log(errorMsg);
			UnityEngine.Debug.LogException(exc);
		}
	}

	/// <summary>
	/// check the bundle file is enqueued or not
	/// a bundle file can be enqueued as 2 different states "OutDated" and "New"
	/// </summary>
	/// <returns>The queue state of the bundle file, <c>None</c> if it is not queued.</returns>
	/// <param name="bundleFileInfoName">Bundle file info name</param>
	public BundleQueueState GetEnqueueBundleFileState(string bundleFileInfoName) {
		lock(QueuedBundleFileInfoLock) {
			if(QueuedBundleFileInfo.ContainsKey (bundleFileInfoName)) {
				return QueuedBundleFileInfo[bundleFileInfoName] ;
			}
			return BundleQueueState.None;
		}
	}

	/// <summary>
	/// Enqueues the initial bundle file
	/// is different from EnqueueBundleFile(), initial bundle queue will always stay in the front of queue
	/// </summary>
	/// <param name="bundleFileName">Bundle file name.</param>
	/// <param name="bundleState">Bundle state.</param>
	/// <param name="autoSave">If set to <c>true</c> auto save.</param>
	public void EnqueueInitialBundleFile(string bundleFileName, BundleQueueState bundleState, bool autoSave = false) {
		// Builds a new dictionary that starts with the new entry and then copies the old ones, so
		// the new name comes first when the queue is enumerated or saved. A name already queued
		// keeps its place.
		lock(QueuedBundleFileInfoLock) {
			if(QueuedBundleFileInfo.ContainsKey(bundleFileName) == false) {
				Dictionary<string, BundleQueueState> tmp = new Dictionary<string, BundleQueueState>();	
				tmp.Add(bundleFileName, bundleState);
				IEnumerable<KeyValuePair<string, BundleQueueState>> unionTmp = tmp.Union(QueuedBundleFileInfo);
				Dictionary<string, BundleQueueState> newDict = unionTmp.ToDictionary (s => s.Key, s => s.Value);
				
				// The old instance is cleared before it is replaced, so any reference to it held
				// elsewhere now sees an empty queue.
				QueuedBundleFileInfo.Clear();
				QueuedBundleFileInfo = newDict;
				
				if(autoSave) {
					SaveDownloadQueueFile();
				}
			}
		}
	}

	/// <summary>
	/// get the bundle file name for checking outdated bundle
	/// </summary>
	/// <returns>The outdated bundle zip name.</returns>
	/// <param name="bundleName">Bundle name.</param>
	/// <param name="fileName">File name.</param>
	public string GetOutdatedBundleZipName(string bundleName, string fileName) {
		// With a bundle name, the bundle is chosen whenever any of its files has a missing or
		// changed MD5 in the history. An already queued bundle, or one with no differing file,
		// gives an empty string. For four files with one differing, 1 >= 2 fails, but 1 > 0 still
		// returns the bundle name.
		int differentBundleCount = 0;

		if(!string.IsNullOrEmpty(bundleName))
		{
			if(this.GetEnqueueBundleFileState(bundleName) != BundleQueueState.None)
			{
				return string.Empty;
			}
			else
			{
				int bundleCount = 0;
				List<BundleInfo> bundleInfosWithSameBundleName = BundleInfoDB.Instance.GetBundleInfoListByBundleName(bundleName);
				for (int i = 0; i < bundleInfosWithSameBundleName.Count; i++)
				{
					BundleInfo bundleInfo = bundleInfosWithSameBundleName[i];
					// With an empty history, every file counts as different.
					if (BundleHistoryDict.Count > 0) {
						if (BundleHistoryDict.ContainsKey(bundleInfo.FileName))
						{
							if (BundleHistoryDict[bundleInfo.FileName] != bundleInfo.FileMd5)
							{
								differentBundleCount++;
							}
						}
						else
						{
							if(!BundleHistoryDict.ContainsKey(bundleInfo.FileName))
								differentBundleCount++;
						}
					}
					else {
						differentBundleCount++;
					}
					bundleCount++;
				}

				// With no database rows, bundleCount is 0 and 0 >= 0 holds, so the bundle name is
				// returned.
				if(differentBundleCount >= (bundleCount * 0.5f))
				{
					return bundleName;
				}
				else if(differentBundleCount > 0 && string.IsNullOrEmpty(fileName))
				{
					return bundleName;
				}
				else if(differentBundleCount > 0)
				{
					return bundleName;
				}
			}
		}
		else
		{
			// Without a bundle name, the file's own bundle is looked up; a file unknown to the
			// database (id 0 or below) gives an empty string.
			BundleInfo bundleInfo = BundleInfoDB.Instance.GetBundleInfoByFileName(fileName);
			if (bundleInfo.BundleInfoId > 0) {
				int bundleCount = 0;
				List<BundleInfo> bundleInfosWithSameBundleName = BundleInfoDB.Instance.GetBundleInfoListByBundleName(bundleInfo.BundleName);
				for (int i = 0; i < bundleInfosWithSameBundleName.Count; i++)
				{
					BundleInfo subBundleInfo = bundleInfosWithSameBundleName[i];
					if (BundleHistoryDict.Count > 0) {
						if (BundleHistoryDict.ContainsKey(subBundleInfo.FileName))
						{
							if (BundleHistoryDict[subBundleInfo.FileName] != subBundleInfo.FileMd5)
							{
								differentBundleCount++;
							}
						}
						else
						{
							if(!BundleHistoryDict.ContainsKey(subBundleInfo.FileName))
								differentBundleCount++;
						}
					}
					else {
						differentBundleCount++;
					}
					bundleCount++;
				}

				// Here the half rule decides. With four files in the bundle, two or more differing
				// returns the bundle name, and one or none returns just fileName.
				if(differentBundleCount >= (bundleCount * 0.5f))
				{
					return bundleInfo.BundleName;
				}
				else
				{
					return fileName;
				}
			}
			else
			{
				return string.Empty;
			}
		}
		// should not have this case
		return string.Empty;
	}

	/// <summary>
	/// Applies the pending upserts and removals gathered during the check and saves the history
	/// once if either list had entries, then clears both lists. Removing a changed bundle's name
	/// makes IsBundleDownloadedByBundleInfo report false until SaveToHistory records the bundle
	/// again.
	/// </summary>
	private void CleanUpHistory() {
		bool isNeedToSaveHistory = false;

		if(NeedToSaveHistory.Count > 0)
		{
			foreach (var item in NeedToSaveHistory) {
				lock(SaveHistoryLock) {
					if(BundleHistoryDict.ContainsKey(item.Key)) {
						BundleHistoryDict[item.Key] = item.Value;
					}
					else {
						BundleHistoryDict.Add(item.Key, item.Value);
					}
				}
			}
			isNeedToSaveHistory = true;
		}
		if(NeedToRemoveHistory.Count > 0)
		{
			for (int i = 0; i < NeedToRemoveHistory.Count; i++)
			{
				lock(SaveHistoryLock) {
					if(BundleHistoryDict.ContainsKey(NeedToRemoveHistory[i]))
					{
						BundleHistoryDict.Remove(NeedToRemoveHistory[i]);
					}
				}
			}
			isNeedToSaveHistory = true;
		}
		if(isNeedToSaveHistory)
		{
			SaveHistory();
			NeedToSaveHistory.Clear();
			NeedToRemoveHistory.Clear();
		}
	}
}
