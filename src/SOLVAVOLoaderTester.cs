/*
 * Test component that loads texture packages either one at a time with logging, or many at once on
 * a lazily created thread pool, collecting their decoders. Start records the main thread,
 * initialises the native wrappers and creates the file manager. In the threaded path, a shared
 * WaitStruct counts down the finished loads; the decoders go to crrt only once the last load
 * reports.
 */
using UnityEngine;
using System.Collections.Generic;
using EvdaFen.Imaging;
using EvdaFen.Solvavo;
using System.Diagnostics;
using Amib.Threading;
using System.Threading;
using EvdaFen.Threading;


public class SOLVAVOLoaderTester : MonoBehaviour {
	
	/// <summary>
	/// Shared by every load of one threaded batch: WaitCount starts at the batch size, the
	/// stopwatch times the whole batch, and LoadedDecoders is filled under a lock because callbacks
	/// can run on several threads.
	/// </summary>
	public class WaitStruct
	{
		public int WaitCount = 0;
		public Stopwatch sw = new Stopwatch();
		public List<TextureDecoder> LoadedDecoders = new List<TextureDecoder>();
	}

	public int MaterialID;
	public int[] LayeredSolvavoIDs;
	public bool asyncLoad = true;
	public bool threaded = false;
	public CascadeRTTester crrt;
	
	SmartThreadPool _stp;
	/// <summary>
	/// Created on first use with 1 to 4 lowest-priority workers; idle threads exit after 10,000 ms,
	/// and work item exceptions are logged through Unity.
	/// </summary>
	SmartThreadPool STP
	{
		get
		{
			if(_stp == null)
			{
				STPStartInfo STPInfo = new STPStartInfo();
				STPInfo.IdleTimeout = (int) (10 * 1000);
				STPInfo.MaxWorkerThreads = 0x4;			
				STPInfo.MinWorkerThreads = 0x1;
				STPInfo.ThreadPriority = System.Threading.ThreadPriority.Lowest;
				_stp = new Amib.Threading.SmartThreadPool(STPInfo);
				_stp.ExceptionDelegate += UnityEngine.Debug.LogException;
			}
			return _stp;
		}
	}
	// Use this for initialization
	void Start () {
		// Start runs on Unity's main thread, so this records that thread.
		UIThreadDispatcher.MainThread = Thread.CurrentThread;
		EvdaFen.IO.Compression.TinyInflater.TinyInflaterWrapper.InitLibrary();
		EvdaFen.Imaging.JpegTurbo.JpegTurboWrapper.InitLibrary();
		EvdaFen.Imaging.ImagingWrapper.InitLibrary();
		
		EvdaFenApplicationDetails EvdaFenAppDetails = new EvdaFenApplicationDetails();
		EvdaFenAppDetails.AndroidInfo = new EvdaFen.AndroidPlatformInfo();
		EvdaFenAppDetails.AndroidInfo.ApplicationName = "com.elvoria.FashionEmpireBoutiqueGirlGame";
		EvdaFenAppDetails.AndroidInfo.AppId = "com.elvoria.FashionEmpireBoutiqueGirlGame";
		EvdaFenAppDetails.AndroidInfo.FolderName = "com.elvoria.FashionEmpireBoutiqueGirlGame";
		
		if (!EvdaFen.IO.FileRequestManager.IsInstantiated)
            EvdaFen.IO.FileRequestManager.Instantiate(EvdaFen.IO.StoragePath.Instantiate(EvdaFenAppDetails), EvdaFen.IO.PlatformFileUtilities.Instantiate());

	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void WaitCount(WaitStruct ws)
	{
		// Interlocked.Decrement gives each caller a distinct result, so exactly one caller sees 0
		// even when callbacks race. With 3 IDs the results are 2, 1 and 0, and only the third
		// caller assigns the list.
		int remaining = Interlocked.Decrement(ref ws.WaitCount);
		if(remaining == 0)
		{
			ws.sw.Stop();
			UnityEngine.Debug.Log ("Waited for:"+ ws.sw.ElapsedMilliseconds);
			crrt.AssignTheList(ws.LoadedDecoders, Color.yellow);
			
		}
	}

	[ContextMenu("LoadThreadedSolvavo")]
	public void LoadAllMaterialThreaded()
	{
		IWorkItemResult[] results = new IWorkItemResult[LayeredSolvavoIDs.Length];
		
		WaitStruct waitStruct = new WaitStruct();
		// With an empty ID array the count starts at 0 and nothing ever reaches AssignTheList.
		waitStruct.WaitCount = LayeredSolvavoIDs.Length;
		waitStruct.sw.Start();
		for(int i=0; i<LayeredSolvavoIDs.Length; i++)
		{
			
			// Copies the value into a local so each closure captures its own ID rather than the
			// shared loop variable.
			int id = LayeredSolvavoIDs[i];
			results[i] = STP.QueueWorkItem(delegate()
			{
				string matFolderName = "3DPackages/Material/";
				string filename = "texture_c_hd_pvretc1.";
				// For example, id 12 gives "3DPackages/Material/texture_c_hd_pvretc1.12.solvavo".
				filename = filename + id.ToString() + ".solvavo";
				string loadmat = matFolderName + filename;
				SolvavoLoader solvavo = new SolvavoLoader(loadmat);
				solvavo.DefaultTextures = true;
				solvavo.Load(delegate(SolvavoLoader f) 
				{
					if(f.Loaded)
					{
						//add to the list of waitstruct
						foreach(KeyValuePair<string, TextureDecoder> pair in f.DecompressedTextures)
						{
							lock(waitStruct.LoadedDecoders)
								waitStruct.LoadedDecoders.Add(pair.Value);
						}	
					}
					// Runs whether or not the load succeeded, so the countdown always reaches zero
					// once every load has called back.
					WaitCount(waitStruct);
				} , asyncLoad, null);
				
			});
		}		
	}
	
	[ContextMenu("Load Solvavo")]
	public void LoadMaterialSolvavo()
	{
		// Repeats Start's setup so this context-menu action also works when Start has not run.
		UIThreadDispatcher.MainThread = Thread.CurrentThread;
		EvdaFen.IO.Compression.TinyInflater.TinyInflaterWrapper.InitLibrary();
		EvdaFen.Imaging.JpegTurbo.JpegTurboWrapper.InitLibrary();
		EvdaFen.Imaging.ImagingWrapper.InitLibrary();
		if(!EvdaFen.IO.FileRequestManager.IsInstantiated)
			EvdaFen.IO.FileRequestManager.Instantiate(EvdaFen.IO.StoragePath.Instantiate(null), EvdaFen.IO.PlatformFileUtilities.Instantiate());
		
		
		string matFolderName = "LocalData/SecureDocuments/StreamingAssets/3DPackages/Material/";
		matFolderName = "3DPackages/Material/";
		string filename = "texture_c_hd_pvretc1.";
		filename = filename + MaterialID.ToString() + ".solvavo";
		string loadmat = matFolderName + filename;
		SolvavoLoader solvavo = new SolvavoLoader(loadmat);
		solvavo.DefaultTextures = true;
		solvavo.Load(delegate(SolvavoLoader f) 
		{
			UnityEngine.Debug.Log("Loaded:" + f.Loaded);
			UnityEngine.Debug.Log("Count:" + f.DecompressedTextures.Count);
			foreach(KeyValuePair<string, TextureDecoder> pair in f.DecompressedTextures)
			{
				UnityEngine.Debug.Log ("Name:" + pair.Key + ":" + pair.Value.TextureCount);
			}
			
			
		} , asyncLoad, null);
		
		// When asyncLoad is true, this can be logged before the callback's output.
		UnityEngine.Debug.Log ("DoneCall");
		
	}
	
	
	[ContextMenu("RenderAndAssign")]
	public void RenderAndAssign()
	{
		
		UnityEngine.Debug.Log("SolvaVo tester render and assign");
		
		// Only starts the threaded batch; the assignment happens later in WaitCount, once every
		// load has finished.
		LoadAllMaterialThreaded();
		
	}
	
}
