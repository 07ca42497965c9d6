/*
 * A context-menu harness that exercises NewBundleUpdateService and times packing-list handling.
 * The concurrency test queues 100 work items on a lazily built thread pool; each item adds and
 * removes one file entry, and the last item to finish releases a semaphore that the calling thread
 * waits on. The packing-list test parses a JSON file from the secure document path and builds a
 * file-to-bundles map from its bundles section. It then loads a bundle-history JSON and times
 * existence checks for each file, first on disk and then against the loaded history.
 */
using UnityEngine;
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Amib.Threading;

public class NBUSTester : MonoBehaviour
{
    SmartThreadPool _Stp;
    NewBundleUpdateService _BUS;
    System.Random rnd = new System.Random();

    /// <summary>
    /// Built on first access with a fixed 20 worker threads at below-normal priority; exceptions
    /// from worker items are reported through Debug.LogException.
    /// </summary>
    SmartThreadPool Stp
    {
        get
        {
            if (_Stp == null)
            {
                STPStartInfo startInfo = new STPStartInfo();
                // The idle timeout is in milliseconds; because min and max workers are both 20,
                // the pool size stays at 20.
                startInfo.IdleTimeout = 10000;
                startInfo.MaxWorkerThreads = 20;
                startInfo.MinWorkerThreads = 20;
                startInfo.ThreadPriority = System.Threading.ThreadPriority.BelowNormal;
                _Stp = new SmartThreadPool(startInfo);
                _Stp.ExceptionDelegate += Debug.LogException;
            }

            return _Stp;
        }
    }

    /// <summary>
    /// Created on first use with two empty strings and reused by every test except JsonTest.
    /// </summary>
    NewBundleUpdateService BUS
    {
        get
        {
            if (_BUS == null)
            {
                _BUS = new NewBundleUpdateService(string.Empty, string.Empty);
            }

            return _BUS;
        }
    }

    void Start()
    {
    }

    /// <summary>
    /// Runs on a pool thread. Each task uses its own name, File_&lt;id&gt;, so its enqueue and
    /// remove touch a distinct key. The shared Counter is decremented atomically, and only the task
    /// that brings it to zero releases the semaphore.
    /// </summary>
    public void Concurrency_Task_1(int TaskID)
    {
        BUS.EnqueueBundleFile("File_" + TaskID, NewBundleUpdateService.BundleQueueState.Downloading);
        int delay = rnd.Next(50, 100);
        delay = 0;
        Thread.Sleep(delay);

        BUS.RemoveFromQueue("File_" + TaskID);
        // Interlocked keeps the count exact across 100 concurrent tasks; a plain decrement could
        // lose updates and never reach zero.
        if (Interlocked.Decrement(ref Counter) == 0)
        {
            s.Release();
        }
    }

    [ContextMenu("json test")]
    public void JsonTest()
    {
        // Builds a local service only; the shared BUS field is left alone.
        NewBundleUpdateService BUS = new NewBundleUpdateService(string.Empty, string.Empty);
    }

    /// <summary>
    /// Created with an initial count of 0 and a maximum of 1, so WaitOne blocks until the single
    /// Release from the last task.
    /// </summary>
    Semaphore s;
    public int Counter;
    [ContextMenu("Test Concurrency")]
    public void Concurrency_1()
    {
        Debug.Log("Coincurrency test 1");
        // Counter must be set before any item is queued, because tasks decrement it as soon as
        // they run.
        int iParallel = 100;
        Counter = iParallel;
        s = new Semaphore(0, 1);
        for (int index = 0; index < iParallel; index++)
        {
            // Copying the index into a local for each iteration gives every lambda its own id;
            // without it, all lambdas would share the for-loop variable.
            int task = index;
            Stp.QueueWorkItem(() =>
            {
                Concurrency_Task_1(task);
            });
        }

        Debug.Log("Start to wait");
        // Blocks the calling thread, here the editor main thread, until all 100 tasks are done.
        s.WaitOne();
        Debug.Log("Test done");
    }

    [ContextMenu("TestJSON")]
    public void TestJSON()
    {
        BUS.EnqueueBundleFile("File_1", NewBundleUpdateService.BundleQueueState.Downloading);
    }

    System.Collections.Hashtable BundleHistory;
    Dictionary<string, List<string>> FileToBundleMap = new Dictionary<string, List<string>>();
    [ContextMenu("Test Packing List")]
    public void TestPackingList()
    {
        // The whole file is read at once; if the file is missing, ReadAllText throws.
        string packingPath = EvdaFen.IO.StoragePath.Instance.SecureDocumentPath + "/packing_list.json";

        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        sw.Start();
        string pl = System.IO.File.ReadAllText(packingPath);
        System.Collections.Hashtable packing = fastJSON.JSON.Parse(pl) as System.Collections.Hashtable;
        sw.Stop();

        Debug.Log("Time take to parse:" + sw.ElapsedMilliseconds);

        // Each direct cast throws InvalidCastException if a section has a different JSON type; a
        // missing key gives null, which casts without error.
        System.Collections.ArrayList Tags = (System.Collections.ArrayList)packing["tags"];
        System.Collections.Hashtable Platforms = (System.Collections.Hashtable)packing["platforms"];
        System.Collections.Hashtable Bundles = (System.Collections.Hashtable)packing["bundles"];
        System.Collections.ArrayList image_qualities = (System.Collections.ArrayList)packing["image_qualities"];
        System.Collections.ArrayList texture_qualities = (System.Collections.ArrayList)packing["texture_qualities"];
        System.Collections.Hashtable dependency_list = (System.Collections.Hashtable)packing["dependency_list"];
        System.Collections.Hashtable info = (System.Collections.Hashtable)packing["info"];

        // The order matters: TestFileIO needs both the map built by ParseBundles and the history
        // loaded by ParseBundleHistory.
        ParseBundles(Bundles);
        ParseBundleHistory();
        TestFileIO();
    }

    /// <summary>
    /// Inverts the bundles section into a map from file name to the bundles that contain that file.
    /// Each bundle node needs a numeric length and a files array of objects with a file key, and
    /// only the first length entries are read. For example, bundle A with files x and y plus bundle
    /// B with file y give x→[A] and y→[A,B].
    /// </summary>
    public void ParseBundles(System.Collections.Hashtable bundles)
    {
        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        sw.Start();

        // Clearing first means a repeated run rebuilds the map instead of adding to it.
        FileToBundleMap.Clear();

        foreach (System.Collections.DictionaryEntry entry in bundles)
        {
            Hashtable node = (Hashtable)entry.Value;
            string bundleName = entry.Key.ToString();
            int length = 0;
            // If length does not parse, TryParse leaves 0 and the bundle adds no files.
            int.TryParse(node["length"].ToString(), out length);
            ArrayList files = (ArrayList)node["files"];

            for (int index = 0; index < length; index++)
            {
                if (FileToBundleMap.ContainsKey(((Hashtable)files[index])["file"].ToString()))
                {
                    List<string> bundleList = new List<string>();
                    bundleList = FileToBundleMap[((Hashtable)files[index])["file"].ToString()];
                    // A file listed twice in one bundle is recorded only once.
                    if (!bundleList.Contains(bundleName))
                    {
                        bundleList.Add(bundleName);
                    }
                }
                else
                {
                    List<string> newBundleList = new List<string>();
                    newBundleList.Add(bundleName);
                    FileToBundleMap.Add(((Hashtable)files[index])["file"].ToString(), newBundleList);
                }
            }
        }

        sw.Stop();
        Debug.Log("Map construction time:" + sw.ElapsedMilliseconds);

        sw.Reset();

        Debug.Log("Done");
    }

    public void ParseBundleHistory()
    {
        string filePath = EvdaFen.IO.StoragePath.Instance.SecureDocumentPath + "/bundle-history.default.general.ggl-hd_pvretc1-2x.json";
        string pl = System.IO.File.ReadAllText(filePath);
        // The cast uses as, so a root that is not a JSON object leaves BundleHistory null.
        BundleHistory = fastJSON.JSON.Parse(pl) as Hashtable;
    }

    /// <summary>
    /// Times two existence checks over every mapped file: File.Exists on disk under the secure
    /// document path, then a key lookup in the in-memory history. The results are discarded, and
    /// only elapsed milliseconds are logged.
    /// </summary>
    public void TestFileIO()
    {
        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        sw.Start();
        foreach (KeyValuePair<string, List<string>> entry in FileToBundleMap)
        {
            string cachedContentFolderPath = EvdaFen.IO.StoragePath.Instance.SecureDocumentPath + "/";
            System.IO.File.Exists(cachedContentFolderPath + entry.Key);
        }

        sw.Stop();
        Debug.Log("(IO)File exist test:" + sw.ElapsedMilliseconds);
        sw.Reset();
        sw.Start();
        foreach (KeyValuePair<string, List<string>> entry in FileToBundleMap)
        {
            for (int index = 0; index < entry.Value.Count; index++)
            {
                // The lookup repeats once for each bundle that holds the file, so this timing
                // grows with file-bundle pairs rather than unique files.
                bool exist = BundleHistory.ContainsKey(entry.Key);
            }
        }
        sw.Stop();

        Debug.Log("(Mem)File exist test:" + sw.ElapsedMilliseconds);
    }
}
