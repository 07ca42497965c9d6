/*
 * Loads textures from URLs through a lazily created singleton component and keeps them cached by
 * URL. Load answers at once from the cache, adds the handler to a pending request for the same
 * URL, or starts a coroutine for a new one. The coroutine runs the download on a low-priority
 * thread pool, waits frame by frame until it finishes, then builds the Texture2D on the main
 * thread, caches it and calls every collected handler. An empty download calls the handlers with
 * null, and Unload destroys and forgets a cached texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amib.Threading;
using UnityEngine;
using ThreadPriority = System.Threading.ThreadPriority;

public class WWWTextureLoader : MonoBehaviour
{
    private static WWWTextureLoader mInstance;

    private static SmartThreadPool _stp;

    public List<Texture2D> TextureList;

    /// <summary>
    /// Finished textures by URL; created on the first successful load.
    /// </summary>
    private Dictionary<string, Texture2D> LoadedImages;

    /// <summary>
    /// Pending URLs mapped to the combined delegate of every handler waiting on them.
    /// </summary>
    private Dictionary<string, Action<Texture2D>> LoadingImages;

    /// <summary>
    /// Created on first use with 1 to 4 lowest-priority workers and a 10000 ms idle timeout;
    /// exceptions from work items go to Debug.LogException.
    /// </summary>
    private static SmartThreadPool STP
    {
        get
        {
            if (_stp == null)
            {
                STPStartInfo stp = new STPStartInfo();

                    stp.IdleTimeout = 10000;
                    stp.MaxWorkerThreads = 4;
                    stp.MinWorkerThreads = 1;
                    stp.ThreadPriority = ThreadPriority.Lowest;

                _stp = new SmartThreadPool(stp);
                _stp.ExceptionDelegate += Debug.LogException;
            }

            return _stp;
        }
    }

    /// <summary>
    /// Creates the loader on a new GameObject the first time, or again after the cached one was
    /// destroyed.
    /// </summary>
    public static WWWTextureLoader Instance
    {
        get
        {
            WWWTextureLoader mLoader;
            if (mInstance == null)
            {
                mLoader = (new GameObject("WWWTextureLoader")).AddComponent<WWWTextureLoader>();
                mInstance = mLoader;
            }
            else
            {
                mLoader = mInstance;
            }
            return mLoader;
        }
    }

    public void Load(string url, Action<Texture2D> completionHandler)
    {
        if (LoadedImages != null && LoadedImages.ContainsKey(url))
        {
            completionHandler(LoadedImages[url]);
            return;
        }

        if (LoadingImages != null && LoadingImages.ContainsKey(url))
        {
            // Combining delegates lets one download serve every caller of the same URL.
            LoadingImages[url] += completionHandler;
            return;
        }

        if (LoadingImages == null)
        {
            LoadingImages = new Dictionary<string, Action<Texture2D>>();
        }

        LoadingImages.Add(url, completionHandler);

        StartCoroutine(fetchImageAtUrl(url));
    }

    public IEnumerator fetchImageAtUrl(string url)
    {
        var ms = new MemoryStream();
        var http = new EvdaFen.Net.FileDownloader.HTTPRequestFileDownloader(url, ms);
        
        var res = STP.QueueWorkItem(() =>
         {
             var success = 0L;
             var failed = 0L;
             var stopwatch = new System.Diagnostics.Stopwatch();
             stopwatch.Start(); http.Download();
             success = stopwatch.ElapsedMilliseconds; stopwatch.Stop();

         });
        // Polling at frame end keeps texture creation on Unity's main thread while the download
        // runs on a worker.
        while (!res.IsCompleted)
        {
            yield return new WaitForEndOfFrame();
        }

        if (ms.Length == 0)
        {
            Debug.Log("Error attempting to load image: Test");
            if (LoadingImages.ContainsKey(url))
            {
                LoadingImages[url](null);
            }
            ms.Close();
        }
        else
        {
            if (LoadingImages.ContainsKey(url))
            {
                if (LoadedImages == null)
                {
                    LoadedImages = new Dictionary<string, Texture2D>();
                }

                // The 2x2 size is only a placeholder; LoadImage resizes it, and true frees the
                // CPU-side copy.
                Texture2D tex0 = new Texture2D(2, 2);
                tex0.LoadImage(ms.ToArray(), true);
                LoadedImages.Add(url, tex0);
                LoadedImages[url].name = url;
                TextureList = LoadedImages.Select(x => x.Value).ToList();
                LoadingImages[url](LoadedImages[url]);
            }
            ms.Close();
        }

        // Removing the entry after the handlers run sends later Load calls to the cache, or to a
        // new download after a failure.
        LoadingImages.Remove(url);
    }

    /// <summary>
    /// Needs at least one finished load, since LoadedImages is created lazily.
    /// </summary>
    public void Unload(string url)
    {
        if (LoadedImages.ContainsKey(url))
        {
            Destroy(LoadedImages[url]);

            LoadedImages.Remove(url);

            TextureList = LoadedImages.Select(x => x.Value).ToList();
        }
    }
}
