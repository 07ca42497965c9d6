/*
 * Creates a shop object hierarchy from an assigned prefab or from an asset bundle file on device
 * storage, sets up visibility components on the children of tagged wall sections, and destroys the
 * instance 15 seconds later. The rootobj field is the shared state: LoadPrefab and DoSomething do
 * nothing while it is non-null, and the timed coroutine clears it. Fixit reads rootobj, so rootobj
 * must be assigned first. DisableIt hides walls through the controllers that Fixit attached.
 */
using UnityEngine;
using System.Collections;

public class DebugShopLoader : MonoBehaviour {
	public bool Async = false;
	/// <summary>
	/// The live shop instance; while non-null it blocks new loads, and WatiAndDestroy resets it.
	/// </summary>
	private GameObject rootobj;
	
	/// <summary>
	/// Holds the bundle only during a synchronous load; it is unloaded and nulled right after
	/// instantiating.
	/// </summary>
	private AssetBundle assetBundle;
	public GameObject ShopPrefab;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	/// <summary>
	/// The field is nulled before Destroy, so a new load is accepted as soon as the 15 second wait
	/// ends.
	/// </summary>
	private IEnumerator WatiAndDestroy()
	{
		yield return new WaitForSeconds(15f);
		//wait for 15 seconds then kill it;
		GameObject temp = rootobj;
		rootobj = null;
		Destroy(temp);
	}
	
	public void LoadPrefab()
	{
		if(ShopPrefab!=null && rootobj == null) //do not create new when one is currently existing
		{
			// Assign before Fixit, which walks rootobj.
			rootobj = GameObject.Instantiate(ShopPrefab)as GameObject;	
			Fixit();
			StartCoroutine(WatiAndDestroy());
		}
	}
	
	public void Fixit()
	{
		// Passing true includes inactive transforms, so inactive wall sections are set up too.
		Transform[] listoftransforms = rootobj.GetComponentsInChildren<Transform>(true);
		foreach(Transform transform in listoftransforms)
		{
			if(transform.CompareTag("WallSection"))
			{
				if(transform!= null) //valid wall section
				{
					// Iterating a Transform visits only its direct children, not deeper
					// descendants.
					foreach(Transform wallChild in transform)
					{
						if(wallChild!= null)
						{
							GameObject childObj = wallChild.gameObject;
							VisibilityCache tempvisCache = childObj.GetComponent<VisibilityCache>();
							if(!tempvisCache)
							{
								tempvisCache = childObj.AddComponent<VisibilityCache>();
							}
							
							WallVisibilityController tempCntl = childObj.GetComponent<WallVisibilityController>();
							if(!tempCntl)
							{
								tempCntl = childObj.AddComponent<WallVisibilityController>();
							}
							// A new one-element array each call, so repeated runs leave each
							// controller targeting only its own object's cache.
							tempCntl.Targets = new VisibilityCache[]{tempvisCache};
							
							
						}
					}
					
					
				}
			}
		}
		
	}
	
	public void DoSomething()
	{
		if(rootobj!= null)
		{
			return; //do not create new when one is currently existing
		}
		
		Debug.Log ("Do Something");
		string path = string.Empty; //android has seperav>ate path
		
		Debug.Log ("Persistent:" + Application.persistentDataPath);
		Debug.Log ("Data:" + Application.dataPath);
		
		path = "/mnt/sdcard/data/.coms.elvoria.FashionEmpireBoutiqueGirlGame/StreamingAssets/";
		string filename = "Shop01.Shop01.ggl.assetbundle";
		path = path + filename;
		
		if(Async)
		{
			
		}
		else
		{
			if(System.IO.File.Exists(path))
			{
				if(assetBundle== null)
					assetBundle = AssetBundle.LoadFromFile(path);
				
				if(assetBundle!= null)
				{
					//not async
					UnityEngine.Object[] objarray = assetBundle.LoadAllAssets();
					int i;
					for(i =0; i < objarray.Length; i++)
					{
						Debug.Log ("Object:" + objarray[i]);
					}
					
					//assume only one prefab
					GameObject assetobj = (GameObject)Instantiate(objarray[0]);
					
					//simulate the package
					rootobj = assetobj;
					// Same setup as LoadPrefab: wire up the walls, then schedule destruction in 15
					// seconds.
					Fixit ();
					StartCoroutine(WatiAndDestroy());
					// Unload(false) releases the bundle file but keeps the loaded assets and the
					// instance alive; nulling the field makes the next load open the file again.
					assetBundle.Unload(false);
					assetBundle = null;
				}
			}
			else
			{
				//no shop installed
				
			}
		}
	}
	
	/// <summary>
	/// Hides every wall child that has a WallVisibilityController; it does nothing without an
	/// instance, and children that Fixit never set up are skipped.
	/// </summary>
	public void DisableIt()
	{
		//look for wall
		if(rootobj != null)
		{
			Transform[] listoftransforms = rootobj.GetComponentsInChildren<Transform>(true);
			foreach(Transform transform in listoftransforms)
			{
				if(transform.CompareTag("WallSection"))
				{
					if(transform!= null) //valid wall section
					{
						Debug.Log("Found a wall section");		
						
						foreach(Transform wallChild in transform)
						{
							if(wallChild!= null)
							{
								GameObject childObj = wallChild.gameObject;
								WallVisibilityController tempCntl = childObj.GetComponent<WallVisibilityController>();
								if(tempCntl)
								{
									tempCntl.SetVisible(false);								
								}
							}
						}
						
						
					}
				}
			}
		}
	}
	
}
