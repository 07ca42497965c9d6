/*
 * Loads furniture prefabs out of asset bundles in a test scene. Start sets up the native libraries
 * and file storage, opens the user and app SQLite databases and, when both are open, builds a list
 * of the furniture placed in a boutique with one entry per bundle. Context-menu and button methods
 * then load one entry at a time, one furniture id, a whole boutique, or a fixed chair bundle.
 * LoadAssetBundle reads the bundle straight from disk, while LoadAssetBundleNew reads the whole
 * file into memory first; with LoadAsync both hand off to the ArtLoader coroutine.
 * CompareAssetFiles hashes three copies of one bundle with MD5 and shows which ones match.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using UnityEngine;
using System.IO;
using SQLite;
using SellaZo.Models.DB;
using EvdaFen.Diagnostics;
using System.Security.Cryptography;
using System.Linq.Expressions;
using System.Linq;
using EvdaFen.Net;
using EvdaFen.IO;

public class TestBoutiqueLoader : MonoBehaviour {
	public UITexture button;
	public UITexture buttonsingle;
	public UILabel label;
	public int boutiqueID=1;
	/// <summary>
	/// Read only by the wait loop in CreateAssetFromFile, where setting it ends that coroutine
	/// before the bundle is used.
	/// </summary>
	public bool Unloaded;
	/// <summary>
	/// Chooses between a coroutine load that returns at once and a blocking load that creates the
	/// object before the call returns.
	/// </summary>
	public bool LoadAsync=true;
	/// <summary>
	/// Cursor into TheList for LoadNext; -1 means nothing is queued. LoadFurnitureList sets it to 0
	/// and LoadNext moves it forward.
	/// </summary>
	public int NextIndex = -1;
	public int FurnitureID = 5569;
	/// <summary>
	/// One entry per distinct bundle; id and ResourceName come from the first furniture row found
	/// for that bundle.
	/// </summary>
	public class Furniture
	{
		public int id;
		public string BundleName;
		public string ResourceName;
	}
	private List<Furniture> TheList = new List<Furniture>();
	/// <summary>
	/// Bundle names already handed to a loader by the boutique-wide methods. Both the old and new
	/// variants use this dictionary and nothing here clears it, so a bundle is skipped by every
	/// later boutique call.
	/// </summary>
	private Dictionary<string, string> Loaded = new Dictionary<string, string>();
	
	void Start () {
		// The main thread is recorded before the native libraries below are initialised.
		EvdaFen.Threading.UIThreadDispatcher.MainThread=System.Threading.Thread.CurrentThread;
		EvdaFen.IO.Compression.TinyInflater.TinyInflaterWrapper.InitLibrary();
		EvdaFen.Imaging.JpegTurbo.JpegTurboWrapper.InitLibrary();
		EvdaFen.Imaging.ImagingWrapper.InitLibrary();
		EvdaFenApplicationDetails appDetails = new EvdaFenApplicationDetails();
        appDetails.AndroidInfo = new EvdaFen.AndroidPlatformInfo();
		appDetails.AndroidInfo.ApplicationName = "com.elvoria.FashionEmpireBoutiqueGirlGame";
        appDetails.AndroidInfo.AppId = "com.elvoria.FashionEmpireBoutiqueGirlGame";
        appDetails.AndroidInfo.FolderName = "com.elvoria.FashionEmpireBoutiqueGirlGame";
        appDetails.BundleVersionCode = 137;
        appDetails.ApplicationVersion = "1.0.0.Tester.02.Avery.030618.u565";
		EvdaFen.Net.HttpRequest.CurrentLoadLocation = EvdaFen.Net.HttpRequest.LoadLocation.EvdaFenACP;
		stats=new StatisticsCollector(appDetails);

        // Guards against instantiating the file manager a second time when another instance of
        // this component has already done so.
        if (!FileRequestManager.IsInstantiated)
        {
			FileRequestManager.Instantiate(StoragePath.Instantiate(appDetails), PlatformFileUtilities.Instantiate());
        }
		Debug.Log("TestBoutiqueLoader Start");

		// Either database file may be missing; its connection then stays null and DBOK stays
		// false, so the boutique list is never built.
		string pu = StoragePath.Instance.GetSecureDocumentPath("user.db");
        if (File.Exists(pu))
        {
			UserDbConn = new SQLiteConnection(pu, true);
		}
		string pa = FileRequestManager.FilePath("app.db");
        if (File.Exists(pa))
        {
			AppDbConn = new SQLiteConnection(pa, true);
		}
		
		Debug.Log("TestBoutiqueLoader Awake");
		// The list is built only when both databases are open and the button is assigned; the
		// button turns green to show the databases opened.
		if(DBOK && button!=null)
		{
			Debug.Log("It's all ok");
			button.color=Color.green;
			LoadFurnitureList(boutiqueID);
		}
	}

	void Awake()
	{

	}
	
	void Update () {

	}
    public bool DBOK
    {
		get
		{
			return ((AppDbConn!=null) && (UserDbConn!=null));
		}
	}
	ISQLiteConnection AppDbConn;
	ISQLiteConnection UserDbConn;

	StatisticsCollector stats;
	/// <summary>
	/// Rebuilds TheList from the user's furniture rows for the boutique, one entry per bundle.
	/// label and stats must already be set, since both are used even when DBOK is false.
	/// </summary>
	public void LoadFurnitureList(int boutiqueID)
	{
		stats.LogEvent("Tester","{\"Event\":\"Furniture List Loading\"}");
		TheList.Clear();
		
		label.text="NextAssetID:"+NextIndex;
		if (DBOK)
		{
			// The query is deferred and only runs at ToList below; the count on the next line
			// reads every row of the table and is used only for logging.
			var query = UserDbConn.Table<UserFurniture>().Where(x => x.UserBoutiqueId == boutiqueID);
			
			int count = UserDbConn.Table<UserFurniture>().ToList().Count();
			Debug.Log("Count:"+count);
			
			
			
			List<UserFurniture> userFurnitures = query.ToList();
			
			Debug.Log("Found!!:"+userFurnitures.Count);
			
			for (int i=0;i<userFurnitures.Count;i++)
			{
				int furnitureID=userFurnitures[i].FurnitureId;
				// First throws if the app database has no row for a furniture id that the user
				// database references.
				var fun = AppDbConn.Table<SellaZo.Models.DB.Furniture>().Where(x => x.FurnitureId == furnitureID).First();
				
				// Deduplicates by bundle name with a linear scan. For example, if ids 10 and 11
				// share a bundle, only id 10 is kept.
				if(TheList.Where(x=> x.BundleName==fun.BundleName).FirstOrDefault() == null)
				{
					Furniture f = new Furniture();
					f.id=furnitureID;
					f.BundleName=fun.BundleName;
					f.ResourceName=fun.ResourcePath;
					TheList.Add(f);
				}
				else
				{
					Debug.Log("Loaded");
				}
			}
			Debug.Log("Total Distinct:"+TheList.Count);
			// The count is appended straight after the word, e.g. three bundles give "Furniture
			// List Distinct Count3".
			stats.LogEvent("Tester","{\"Event\":\"Furniture List Distinct Count"+TheList.Count+"\"}");
			// A non-empty list resets the cursor to its first entry and marks the single-load
			// button green.
			if(TheList.Count >0)
			{
				NextIndex=0;
				label.text="NextAssetID:"+TheList[NextIndex].id;
				buttonsingle.color=Color.green;
			}
		}
		stats.LogEvent("Tester","{\"Event\":\"Furniture List Loaded\"}");
	}
	[ContextMenu("LoadNext")]
	public void LoadNext()
	{
		if(NextIndex==-1)
		{
			return;
		}
		stats.LogEvent("Tester","{\"Event\":\"Loading"+TheList[NextIndex].BundleName+"\"}");
		// The bundle file name is BundleName plus ".ggl.assetbundle"; the resource name is the
		// asset path inside that bundle.
		LoadAssetBundle(TheList[NextIndex].BundleName + ".ggl.assetbundle", TheList[NextIndex].ResourceName);
		NextIndex++;
		// After the last entry the cursor returns to -1. With three entries, three calls load
		// indexes 0, 1 and 2, and any later call returns at once until the list is rebuilt.
		if(TheList.Count<=NextIndex)
		{
			NextIndex=-1;
			label.text="NextAssetID:"+NextIndex;
		}
		else
			label.text="NextAssetID:"+TheList[NextIndex].id;
		
	}
	[ContextMenu("LoadCurrent Boutique")]
	public void LoadCurrentBoutiqueFurnitures()
	{
		LoadBoutiqueFurnitures(boutiqueID);
	}
	public void LoadCurrentBoutiqueFurnituresNew()
	{
		LoadBoutiqueFurnituresNew(boutiqueID);
	}

	[ContextMenu("Load OldAssetbundle")]
	public void LoadResourcesOldAssetBundle()
	{
		stats.LogEvent("TesterLoader", "{\"Event\":\"LoadFurnitureassetbundleOld\"}");
		// Asset path inside the bundle. The bundle's raw bytes are stored as a TextAsset in
		// Resources and loaded with LoadFromMemory.
		string gameObjectName = "Project/AssetBundles/Furniture01/Chair/Chair15_L01";
		TextAsset tmthb = Resources.Load("Furniture01.Chair15_L01.ggl.assetbundle.old") as TextAsset;
		AssetBundle bundle = AssetBundle.LoadFromMemory(tmthb.bytes);
		GameObject prefab = (GameObject)bundle.LoadAsset(gameObjectName);
		GameObject it = (GameObject)UnityEngine.Object.Instantiate(prefab);
		bundle.Unload(false);
		// insideUnitCircle is a Vector2, so the object lands on the XY plane with z = 0, within 3
		// units of the origin.
		it.transform.position=UnityEngine.Random.insideUnitCircle*3;
	}
	[ContextMenu("Load NewAssetbundle")]
	public void LoadResourcesAssetBundle()
	{
		stats.LogEvent("TesterLoader", "{\"Event\":\"LoadFurnitureassetbundleNew\"}");
		string gameObjectName = "Project/AssetBundles/Furniture01/Chair/Chair15_L01";
		TextAsset tmthb = Resources.Load("Furniture01.Chair15_L01.ggl.assetbundle") as TextAsset;
		AssetBundle bundle = AssetBundle.LoadFromMemory(tmthb.bytes);
		GameObject prefab = (GameObject)bundle.LoadAsset(gameObjectName);
		GameObject it = (GameObject)UnityEngine.Object.Instantiate(prefab);
		bundle.Unload(false);
		it.transform.position=UnityEngine.Random.insideUnitCircle*3;
	}

	[ContextMenu("Load Funiture")]
	public void LoadFurnitureID()
	{
		stats.LogEvent("TesterLoader", "{\"Event\":\"LoadFurnitureID\"}");
		var fun = (from ItemCurrent in AppDbConn.Table<SellaZo.Models.DB.Furniture>() where ItemCurrent.FurnitureId == FurnitureID select ItemCurrent).First();
		
		stats.LogEvent("TesterLoader", "{\"Event\":\"Calling function\"}");
		LoadAssetBundle(fun.BundleName + ".ggl.assetbundle", fun.ResourcePath);
	}

	public void LoadFurnitureIDNew()
	{
		stats.LogEvent("TesterLoader", "{\"Event\":\"LoadFurnitureID New\"}");
		var fun = (from ItemCurrent in AppDbConn.Table<SellaZo.Models.DB.Furniture>() where ItemCurrent.FurnitureId == FurnitureID select ItemCurrent).First();
		
		stats.LogEvent("TesterLoader", "{\"Event\":\"Calling function New\"}");
		LoadAssetBundleNew(fun.BundleName + ".ggl.assetbundle", fun.ResourcePath);
	}

	/// <summary>
	/// Unlike LoadFurnitureList, loads every distinct bundle of the boutique at once instead of
	/// queuing them for LoadNext.
	/// </summary>
	public void LoadBoutiqueFurnitures(int boutiqueID)
	{
		var query = UserDbConn.Table<UserFurniture>().Where(x => x.UserBoutiqueId == boutiqueID);
		
		int count = UserDbConn.Table<UserFurniture>().ToList().Count();
		Debug.Log("Count:"+count);



		List<UserFurniture> userFurnitures = query.ToList();
		
		Debug.Log("Found!!:"+userFurnitures.Count);

		for (int i=0;i<userFurnitures.Count;i++)
		{
			int furnitureID=userFurnitures[i].FurnitureId;
			var fun = (from ItemCurrent in AppDbConn.Table<SellaZo.Models.DB.Furniture>() where ItemCurrent.FurnitureId == furnitureID select ItemCurrent).First();

			if(!Loaded.ContainsKey(fun.BundleName))
			{
				// The name is marked before loading, so a synchronous load that throws still
				// leaves the bundle marked and it is not retried.
				Loaded.Add(fun.BundleName, fun.BundleName);
				LoadAssetBundle(fun.BundleName + ".ggl.assetbundle", fun.ResourcePath);
			}
			else
			{
				Debug.Log("Already loaded!!!!");
			}

		}
	}

	public void LoadBoutiqueFurnituresNew(int boutiqueID)
	{
		var query = UserDbConn.Table<UserFurniture>().Where(x => x.UserBoutiqueId == boutiqueID);
		
		int count = UserDbConn.Table<UserFurniture>().ToList().Count();
		Debug.Log("Count:"+count);
		
		
		
		List<UserFurniture> userFurnitures = query.ToList();
		
		Debug.Log("Found!!:"+userFurnitures.Count);
		
		for (int i=0;i<userFurnitures.Count;i++)
		{
			int furnitureID=userFurnitures[i].FurnitureId;
			var fun = (from ItemCurrent in AppDbConn.Table<SellaZo.Models.DB.Furniture>() where ItemCurrent.FurnitureId == furnitureID select ItemCurrent).First();
			
			if(!Loaded.ContainsKey(fun.BundleName))
			{
				Loaded.Add(fun.BundleName, fun.BundleName);
				LoadAssetBundleNew(fun.BundleName + ".ggl.assetbundle", fun.ResourcePath);
			}
			else
			{
				Debug.Log("Already loaded!!!!");
			}
			
		}
	}

	IEnumerator ArtLoader(string assetpath)
	{
		yield break;
	}

	/// <summary>
	/// On the async path it polls once per frame until the load finishes, then instantiates the
	/// prefab and passes the bundle, still loaded, to the callback. The sync path only loads the
	/// bundle and creates no object.
	/// </summary>
	private IEnumerator CreateAssetFromFile(string filePath, string PrefabName, Action<AssetBundle> callback = null)
	{
		Debug.Log("Create asset:"+filePath);
		if(LoadAsync)
		{
			AssetBundleCreateRequest bundleLoadRequest=null;

			try
			{
				bundleLoadRequest = UnityEngine.AssetBundle.LoadFromFileAsync(filePath);
			}
			catch(Exception)
			{
				callback(null);
			}
			bool isDone = bundleLoadRequest.isDone;

			while (!isDone)
			{
				if (Unloaded)
					yield break;
				yield return new WaitForEndOfFrame();
				isDone = bundleLoadRequest.isDone;
			}

			AssetBundle AssetBundle = bundleLoadRequest.assetBundle;

			GameObject Prefab = AssetBundle.LoadAsset<GameObject>(PrefabName);
			GameObject.Instantiate(Prefab);
			if (callback != null)
				callback(AssetBundle);
		}
		else
		{
			AssetBundle AssetBundle = UnityEngine.AssetBundle.LoadFromFile(filePath);
			if (callback != null)
				callback(AssetBundle);
		}
	}

	[ContextMenu("LoadAssetBundleNew")]
	public void LoadAssetBundleNew(string assetbundlename,string assetname)
	{
		stats.LogEvent("TesterLoader", "{\"Event\":\"LoadAssetBundle:" + assetbundlename + "\"}");
		string path = StoragePath.Instance.GetSecureDocumentPath("StreamingAssets/" + assetbundlename);
		
		if(LoadAsync)
		{
			stats.LogEvent("TesterLoader", "{\"Event\":\"AsyncLoading:" + assetbundlename + "\"}");
			AssetBundleCreateRequest ABCR=AssetBundle.LoadFromFileAsync(path);
			StartCoroutine(ArtLoader(ABCR,assetname));
		}
		else
		{
			AssetBundle bundle=null;
			stats.LogEvent("TesterLoader", "{\"Event\":\"SyncLoading(New):" + assetbundlename + "\"}");
			using (MemoryStream stream = new MemoryStream())
			{
				using (FileStream fileStreamReader = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					// The buffer is sized to the whole file and filled by a single Read call.
					byte[] buffer = new byte[fileStreamReader.Length];
					fileStreamReader.Read(buffer, 0, (int)fileStreamReader.Length);
					stream.Write(buffer, 0, (int)fileStreamReader.Length);
				}
				bundle = AssetBundle.LoadFromMemory(stream.ToArray());
			}
			stats.LogEvent("TesterLoader", "{\"Event\":\"SyncLoading:LoadAsset(New)\"}");
			GameObject prefab = (GameObject)bundle.LoadAsset(assetname);
			stats.LogEvent("TesterLoader", "{\"Event\":\"SyncLoading:Instantiation(New)\"}");
			GameObject it = (GameObject)UnityEngine.Object.Instantiate(prefab);
			// Unload(false) frees the bundle but keeps the prefab instance just created.
			bundle.Unload(false);
			it.transform.position = UnityEngine.Random.insideUnitCircle * 3;
		}
	}
	[ContextMenu("LoadAssetBundle")]
	public void LoadAssetBundle(string assetbundlename,string assetname)
	{
		stats.LogEvent("TesterLoader", "{\"Event\":\"LoadAssetBundle:" + assetbundlename + "\"}");
		string path = StoragePath.Instance.GetSecureDocumentPath("StreamingAssets/" + assetbundlename);
		
		if(LoadAsync)
		{
			stats.LogEvent("TesterLoader", "{\"Event\":\"AsyncLoading:" + assetbundlename + "\"}");
			// The method returns before the object exists; ArtLoader finishes the load on later
			// frames.
			AssetBundleCreateRequest ABCR=AssetBundle.LoadFromFileAsync(path);
			StartCoroutine(ArtLoader(ABCR,assetname));
		}
		else
		{
			stats.LogEvent("TesterLoader", "{\"Event\":\"SyncLoading:" + assetbundlename + "\"}");
			AssetBundle bundle = AssetBundle.LoadFromFile(path);
			stats.LogEvent("TesterLoader", "{\"Event\":\"SyncLoading:LoadAsset\"}");
			GameObject prefab = (GameObject)bundle.LoadAsset(assetname);
			stats.LogEvent("TesterLoader", "{\"Event\":\"SyncLoading:Instantiation\"}");
			GameObject it = (GameObject)UnityEngine.Object.Instantiate(prefab);
			bundle.Unload(false);
			it.transform.position = UnityEngine.Random.insideUnitCircle * 3;
		}
	}

    /// <summary>
    /// Polls the request every 0.1 s of scaled time, then loads and instantiates the asset
    /// synchronously from the finished bundle.
    /// </summary>
    IEnumerator ArtLoader(AssetBundleCreateRequest ABCR, string assetname)
    {

        while(!ABCR.isDone)
        {
            yield return new WaitForSeconds(0.1f);
        }

		stats.LogEvent("TesterLoader", "{\"Event\":\"AsyncLoading:LoadAsset\"}");
		// The bundle is unloaded once the piece is created, keeping the instantiated objects, so
		// the same bundle can be loaded again later in the session.
		GameObject prefab = (GameObject)ABCR.assetBundle.LoadAsset(assetname);
		stats.LogEvent("TesterLoader", "{\"Event\":\"AsyncLoading:Instantiation\"}");
		GameObject it = (GameObject)UnityEngine.Object.Instantiate(prefab);
		ABCR.assetBundle.Unload(false);
		it.transform.position = UnityEngine.Random.insideUnitCircle * 3;
  
        yield break;
    }
	/// <summary>
	/// Returns the MD5 of the bytes as uppercase hex with two digits per byte, so the 16-byte hash
	/// gives 32 characters; a byte 0x0A becomes "0A".
	/// </summary>
	string GetFileMD5(byte[] data)
	{
		MD5 md5 = new MD5CryptoServiceProvider();
		byte[] retVal = md5.ComputeHash(data);
		StringBuilder sb = new StringBuilder();
		foreach (byte t in retVal)
		{
			sb.Append(string.Format("{0:X2}", t));
		}
		return sb.ToString();
	}
	/// <summary>
	/// md hashes the new Resources copy, md5 the old copy, and md6 the file on disk. When all three
	/// differ, the label says so. Otherwise the disk file is matched first against the new copy,
	/// then against the old one. When all three are equal the label shows "Same as 1". When only
	/// the two Resources copies match, the last label is used.
	/// </summary>
	public void CompareAssetFiles()
	{
        stats.LogEvent("TesterLoader", "{\"Event\":\"CompareAssetFiles\"}");

		// Resources.Load gives null when the asset is missing, and the as-cast then leaves tmthb
		// null, so reading bytes throws.
		TextAsset tmthb = Resources.Load("Furniture01.Chair15_L01.ggl.assetbundle") as TextAsset;
		string md = GetFileMD5(tmthb.bytes);
		
		TextAsset tmthb1 = Resources.Load("Furniture01.Chair15_L01.ggl.assetbundle.old") as TextAsset;
		string md5 = GetFileMD5(tmthb1.bytes);



		string path = StoragePath.Instance.GetSecureDocumentPath("StreamingAssets/" + "Furniture01.Chair15_L01.ggl.assetbundle");

		string md6=string.Empty;
		using (MemoryStream stream = new MemoryStream())
		{
			using (FileStream fileStreamReader = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				byte[] buffer = new byte[fileStreamReader.Length];
				fileStreamReader.Read(buffer, 0, (int)fileStreamReader.Length);
				stream.Write(buffer, 0, (int)fileStreamReader.Length);
			}
			md6 = GetFileMD5(stream.ToArray());
		}

		Debug.Log("MD01:" + md);
		Debug.Log("MD02:" + md5);
		Debug.Log("MD03:" + md6);
		stats.LogEvent("TesterLoader", "{\"MD5\":\"" + md + ":" + md5 + ":"+ md6 + "\"}");
		if (md != md5 && md != md6 && md5!=md6)
			label.text = "All Different";
		else if (md6 == md)
			label.text = "Same as 1";
		else if (md6 == md5)
			label.text = "Same as 2";
		else
			label.text = "WTF";
	}
	
}
