/*
 * Manual harness for loading one asset bundle from local storage. Start records the main thread,
 * loads native libraries and instantiates FileRequestManager with storage details.
 * LoadAssetBundle, run from the context menu, finds a fixed bundle file and loads it through
 * CreateAssetFromFile, either synchronously or by polling once per frame. In the callback each
 * texture on the prefab's SolvavoRootComponent is replaced by a half-size copy that is rebound to
 * the matching material, and three instances are spawned. Start must have run first, and a bundle
 * is loaded only while AssetBundle is null.
 */
using System.Threading;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using EvdaFen;
using EvdaFen.Loader;
using EvdaFen.IO;
using EvdaFen.Imaging;
using EvdaFen.Imaging.JpegTurbo;
using EvdaFen.IO.Compression;
using EvdaFen.IO.Compression.TinyInflater;
using EvdaFen.Threading;

public class AssetBundleTester : MonoBehaviour
{
    /// <summary>
    /// Selects the polling path in CreateAssetFromFile.
    /// </summary>
    public bool LoadAsync = false;
    /// <summary>
    /// Checked on each frame of the asynchronous load to abandon it, in which case the callback
    /// never runs.
    /// </summary>
    private bool Unloaded = false;
    /// <summary>
    /// Once set, LoadAssetBundle will not load again.
    /// </summary>
    private AssetBundle AssetBundle;
	// Use this for initialization
	void Start () 
    {
        Debug.Log("AssetBundleTester Start");
        // Start runs on Unity's main thread, so this records that thread for the dispatcher.
        UIThreadDispatcher.MainThread = Thread.CurrentThread;

        TinyInflaterWrapper.InitLibrary();
        JpegTurboWrapper.InitLibrary();
        ImagingWrapper.InitLibrary(); //We load the c++ dlls here because this was the quickest way to implement the ImagingWrapper

        // Identifies the Android application and its storage subfolder for StoragePath.
        EvdaFenApplicationDetails gameInfo = new EvdaFenApplicationDetails();
        gameInfo.AndroidInfo = new AndroidPlatformInfo();
        gameInfo.AndroidInfo.ApplicationName = "com.elvoria.FashionEmpireBoutiqueGirlGame"; //bundle identifier
        gameInfo.AndroidInfo.AppId = "com.elvoria.FashionEmpireBoutiqueGirlGame"; //same as bundle identifier
        gameInfo.AndroidInfo.FolderName = "com.elvoria.FashionEmpireBoutiqueGirlGame"; //name of subfolder under Local storage
        gameInfo.BuildVersion = "1.0.0.Tester.03.Robin";

        // The manager is created only once, so a later Start reuses it.
        if (!FileRequestManager.IsInstantiated)
        {
            FileRequestManager.Instantiate(StoragePath.Instantiate(gameInfo), PlatformFileUtilities.Instantiate());
        }
    }

	// Update is called once per frame
	void Update () 
    {
    
	}

    /// <summary>
    /// Sets AssetBundle, then runs the callback in either branch.
    /// </summary>
    IEnumerator CreateAssetFromFile(string filePath, Action callback = null)
    {
        if (LoadAsync)
        {
            AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(filePath);
            bool isDone = request.isDone;
            // Waits until the end of each frame and re-reads isDone, stopping early if Unloaded is
            // set.
            while (!isDone)
            {
                if (Unloaded)
                {
                    yield break;
                }
                yield return new WaitForEndOfFrame();
                isDone = request.isDone;
            }

            AssetBundle = request.assetBundle;

            if (callback != null)
            {
                callback();
            }
        }
        else
        {
            AssetBundle = AssetBundle.LoadFromFile(filePath);
            if (callback != null)
            {
                callback();
            }
        }

        yield break;
    }

    [ContextMenu (@"Load AssetBundle")]
    public void LoadAssetBundle()
    {
        // Both the existence check and the path come from FileRequestManager, so Start must run
        // first.
        bool foundBundle = FileRequestManager.FileExists(@"Furniture01.Fitting1_L01.ggl.assetbundle");

        if (foundBundle && AssetBundle == null)
        {
            string filePath = FileRequestManager.FilePath(@"Furniture01.Fitting1_L01.ggl.assetbundle");
            Debug.Log("Found the asset bundle");

            StartCoroutine(CreateAssetFromFile(filePath, () =>
            {
                Debug.Log("loaded!!");

                // Loads the prefab asset itself, not an instance, so the texture changes below
                // alter the asset that every instance shares.
                GameObject go = AssetBundle.LoadAsset<GameObject>("Fitting1_L01");
                if (go != null)
                {
                    Debug.Log("Prefab loaded from asset bundle");
                    {
                        SolvavoRootComponent solvavoRootComponent = go.GetComponentInChildren<SolvavoRootComponent>(true);
                        if(solvavoRootComponent != null)
                        {
                            // Textures[i] is paired with Materials[i], so Materials needs an entry
                            // at each texture index.
                            for(int i = 0; i < solvavoRootComponent.Textures.Count; i++)
                            {
                                // Renames the texture to name:width:height:format, e.g.
                                // wood:512:256:DXT1.
                                solvavoRootComponent.Textures[i].name = solvavoRootComponent.Textures[i].name + ":" + solvavoRootComponent.Textures[i].width + ":" + solvavoRootComponent.Textures[i].height + ":" + solvavoRootComponent.Textures[i].format;

                                //Blit Texture to a RenderTexture
                                 RenderTexture tempRenderTexture  = RenderTexture.GetTemporary(solvavoRootComponent.Textures[i].width/2, solvavoRootComponent.Textures[i].height/2, 0, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Linear);
                                 // The temporary target is half size in each dimension, e.g.
                                 // 512x256 becomes 256x128, in half-float linear format, and Blit
                                 // scales the source into it.
                                 Graphics.Blit(solvavoRootComponent.Textures[i], tempRenderTexture);

                                 RenderTexture orginalRenderTexture = RenderTexture.active;
                                 // ReadPixels reads from the active render texture, so the
                                 // temporary target is made active and the previous one is
                                 // restored afterwards.
                                 RenderTexture.active = tempRenderTexture;

                                 //Add Render Texture as a Texture2d and resave
                                 Texture2D tempTexture2D = new Texture2D(tempRenderTexture.width, tempRenderTexture.height); 
                                 tempTexture2D.ReadPixels(new Rect(0, 0, tempRenderTexture.width, tempRenderTexture.height),0,0  );
                                 // Apply uploads the read pixels so the texture can be sampled.
                                 tempTexture2D.Apply();

                                 RenderTexture.active = orginalRenderTexture;
                                 RenderTexture.ReleaseTemporary(tempRenderTexture); 
                               
                                //Destroy and Reset texture so we can re-assign it later on
                                tempTexture2D.name = solvavoRootComponent.Textures[i] + "Recomp"; 
                                 // Destroys the bundle's texture asset itself, which needs
                                 // allowDestroyingAssets true.
                                 UnityEngine.Object.DestroyImmediate(solvavoRootComponent.Textures[i],true);
                                 // The material is pointed at the new texture straight after, so
                                 // it stops referencing the destroyed one.
                                 solvavoRootComponent.Textures[i] = tempTexture2D;

                                 // We need to update the material so that it recalls the texture
                                 solvavoRootComponent.Materials[i].SetTexture("_MainTex", tempTexture2D);
                              
                            }
                        }

                        // Three instances, each activated explicitly.
                        GameObject instance = (GameObject) Instantiate(go);
                        instance.SetActive(true);
                        instance = (GameObject) Instantiate(go);
                        instance.SetActive(true);
                        instance = (GameObject) Instantiate(go);
                        instance.SetActive(true);

                    }
                }
            }));
        }
        else
        {
            // Logged when the file is absent or a bundle is already loaded.
            Debug.Log("Unable to find the darn thing");
        }
    }
}
