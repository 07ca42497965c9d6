/*
 * A Unity component that benchmarks two JSON libraries on three local bundle files and prototypes
 * a download queue built on them. The bundle package file is parsed with fastJSON, converted to
 * nested Hashtables, and indexed by tag into lists of bundle file names, while the history file
 * supplies the names of files already downloaded. InitBundlePackage must run first, because the
 * queueing and fake download commands all use the BP field it fills. Tags are expanded into files
 * on one thread pool, files are pulled from the queue and "downloaded" on a second pool, and the
 * pending list is rewritten to disk after each change.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using Amib.Threading;
/// <summary>
/// JSON parsing with (fastJson) and io performance evaluation.
/// 
/// </summary>
public class NewBundleUpdateServicePrototyper : MonoBehaviour
{
    public class FilePackage
    {
        public string md5 = string.Empty;
        public string filename = string.Empty;
        public long bun_size;
    }

    // For testing
    private SmartThreadPool STP
    {
        get
        {
            // Built lazily on first read with one to four worker threads at lowest priority, and
            // idle threads are let go after 10 s; any exception a work item throws is passed to
            // Debug.LogException.
            if (_STP == null)
            {
                STPStartInfo stpStartInfo = new STPStartInfo();
                stpStartInfo.IdleTimeout = 10000;   // 10 sec
                stpStartInfo.MaxWorkerThreads = 4;
                stpStartInfo.MinWorkerThreads = 1;
                stpStartInfo.ThreadPriority = System.Threading.ThreadPriority.Lowest;

                _STP = new SmartThreadPool(stpStartInfo);
                _STP.ExceptionDelegate += Debug.LogException;
            }

            return _STP;
        }
        set
        {
            // Assigning null makes the next read build a new pool with the same settings.
            _STP = value;
        }
    }

    private SmartThreadPool _STP;

    /// <summary>
    /// A second pool built the same way as STP, so the fake downloads started by StartFakeDownload
    /// run on separate threads from the tag expansion queued by QueueAllTagsForDownload.
    /// </summary>
    private SmartThreadPool STP2
    {
        get
        {
            if (_STP2 == null)
            {
                STPStartInfo stpStartInfo = new STPStartInfo();
                stpStartInfo.IdleTimeout = 10000;   // 10 sec
                stpStartInfo.MaxWorkerThreads = 4;
                stpStartInfo.MinWorkerThreads = 1;
                stpStartInfo.ThreadPriority = System.Threading.ThreadPriority.Lowest;

                _STP2 = new SmartThreadPool(stpStartInfo);
                _STP2.ExceptionDelegate += Debug.LogException;
            }

            return _STP2;
        }
        set
        {
            _STP2 = value;
        }
    }

    private SmartThreadPool _STP2;

    /// <summary>
    /// Set in Start, so it holds the most recently started instance.
    /// </summary>
    public static NewBundleUpdateServicePrototyper Instance;
    /// <summary>
    /// Filled only by InitBundlePackage; every queue command below dereferences it, so they fail
    /// until that menu command has run.
    /// </summary>
    public BundlePackage BP;
    /// <summary>
    /// Counts CheckTag calls; nothing here resets it.
    /// </summary>
    public int Count;
    /// <summary>
    /// Important:
    /// because dictionary cast to a non-typed Dict will cause problems(fastjson dictionary -> Dictionary of <object,object> -> Dictionary of <string, List<Object>) Will be problematic for the typecasting
    /// </summary>
    /// <param name="dict"></param>
    public static Hashtable DictionaryToHashtable(IDictionary dict)
    {
        // Recursively copies a parsed JSON object. Nested dictionaries become Hashtables, and
        // dictionaries sitting directly inside a list are replaced by Hashtables inside that same
        // list, so the input's lists are changed in place and shared with the result. Lists inside
        // lists, and dictionaries within those, are left unchanged. Example:
        // {"files":[{"name":"a"}]} yields a Hashtable whose "files" entry is the original list,
        // which now holds a Hashtable for {"name":"a"}.
        Hashtable table = new Hashtable();
        foreach(DictionaryEntry entry in dict)
        {
            if (entry.Value is IDictionary)
            {
                Hashtable tempChild = DictionaryToHashtable((IDictionary)entry.Value);
                table.Add(entry.Key, tempChild);
            }
            else if (entry.Value is IList)
            {
                IList childList = (IList)entry.Value;
                for (int i = 0; i < childList.Count;i++ )
                {
                    if (childList[i] is IDictionary)
                    {
                        Hashtable t = DictionaryToHashtable((IDictionary)childList[i]);
                        childList[i] = t;
                    }
                }
                table.Add(entry.Key, childList);
            }
            else
            {
                table.Add(entry.Key, entry.Value);
            }
        }

        return table;
    }
	// Use this for initialization
	void Start ()
    {
	    // Publishes this component through the static Instance field.
	    Instance = this;
	}
	
	// Update is called once per frame
	void Update ()
    {
	}

    #region ParsingTest
    [ContextMenu("TestAndParse")]
    public void TestAndParse()
    {
        // Times reading and parsing the three files with fastJSON, disk reads included. A missing
        // file is skipped and each parse result is discarded, so the logged milliseconds are the
        // only output.
        System.Diagnostics.Stopwatch SW = new System.Diagnostics.Stopwatch();
        SW.Start();
       
        string testFolder = "LocalData/SecureDocuments/";
        string testBundleHistoryFileName = "bundle-history.default.general.ggl-hd_pvretc1-2x.json";                

        string testBundlePackageFileName = "bundle-package.default.general.ggl-hd_pvretc1-2x.json";

        string testQueueFN = "bundle-queue.default.default.ggl-hd_pvretc1-2x.json";

        if (File.Exists(testFolder + testBundleHistoryFileName))
        {
            string json = File.ReadAllText(testFolder + testBundleHistoryFileName);

            fastJSON.JSON.Parse(json);
        }

        if (File.Exists(testFolder + testBundlePackageFileName))
        {
            string json = File.ReadAllText(testFolder + testBundlePackageFileName);
            fastJSON.JSON.Parse(json);
        }

        if (File.Exists(testFolder + testQueueFN))
        {
            string json1 = File.ReadAllText(testFolder + testQueueFN);
            fastJSON.JSON.Parse(json1);
        }
        SW.Stop();
        Debug.Log("Parse all json time:" + SW.ElapsedMilliseconds);
    }

    [ContextMenu("OldJSONParser")]
    public void TestAndParse_Old()
    {
        // The same measurement as TestAndParse but with MiniJSON, so the two logged times can be
        // compared.
        System.Diagnostics.Stopwatch SW = new System.Diagnostics.Stopwatch();
        SW.Start();

        string testFolder = "LocalData/SecureDocuments/";
        string testBundleHistoryFileName = "bundle-history.default.general.ggl-hd_pvretc1-2x.json";

        string testBundlePackageFileName = "bundle-package.default.general.ggl-hd_pvretc1-2x.json";

        string testQueueFN = "bundle-queue.default.default.ggl-hd_pvretc1-2x.json";

        if (File.Exists(testFolder + testBundleHistoryFileName))
        {
            string json = File.ReadAllText(testFolder + testBundleHistoryFileName);

            MiniJSON.jsonDecode(json);
        }
        if (File.Exists(testFolder + testBundlePackageFileName))
        {
            string json = File.ReadAllText(testFolder + testBundlePackageFileName);
            MiniJSON.jsonDecode(json);
        }

        if (File.Exists(testFolder + testQueueFN))
        {
            string json1 = File.ReadAllText(testFolder + testQueueFN);
            MiniJSON.jsonDecode(json1);
        }
        SW.Stop();
        Debug.Log("(old)Parse all json time:" + SW.ElapsedMilliseconds);
    }
    #endregion
    #region Encoding and Decoding test
    [ContextMenu("OldJSONWriter")]
    public void OldWriter()
    {
        // Decodes the three files with MiniJSON, then re-encodes each one and writes it under a
        // shorter name in the same folder, logging decode and encode times separately.
        System.Diagnostics.Stopwatch SW = new System.Diagnostics.Stopwatch();
        SW.Start();

        string testFolder = "LocalData/SecureDocuments/";
        string testBundleHistoryFileName = "bundle-history.default.general.ggl-hd_pvretc1-2x.json";

        string testBundlePackageFileName = "bundle-package.default.general.ggl-hd_pvretc1-2x.json";

        string testQueueFN = "bundle-queue.default.default.ggl-hd_pvretc1-2x.json";

        object bh = null;
        object bp = null;
        object bq = null;
        if (File.Exists(testFolder + testBundleHistoryFileName))
        {
            string json = File.ReadAllText(testFolder + testBundleHistoryFileName);

            bh = MiniJSON.jsonDecode(json);
        }
        if (File.Exists(testFolder + testBundlePackageFileName))
        {
            string json = File.ReadAllText(testFolder + testBundlePackageFileName);
            bp = MiniJSON.jsonDecode(json);
        }

        if (File.Exists(testFolder + testQueueFN))
        {
            string json1 = File.ReadAllText(testFolder + testQueueFN);
            bq = MiniJSON.jsonDecode(json1);
        }
        SW.Stop();
        Debug.Log("(old)Parse all json time:" + SW.ElapsedMilliseconds);

        string bhDest = "bundle-history.json";
        string bpDest = "bundle-package.json";
        string bqDest = "bundle-queue.json";

        if(File.Exists(testFolder+bhDest))
        {
            // Existing outputs are removed first so each run writes fresh files; after the
            // deletes, the File.Exists checks below pass.
            File.Delete(testFolder + bhDest);
        }

        if (File.Exists(testFolder + bpDest))
        {
            File.Delete(testFolder + bpDest);
        }

        if (File.Exists(testFolder + bqDest))
        {
            File.Delete(testFolder + bqDest);
        }
        // Reset sets the timer back to zero, so the second log covers only encoding and writing.
        SW.Reset();
        SW.Start();
        if (!File.Exists(testFolder + bhDest))
        {            
            // If a source file was missing, its object is still null, and null is what gets passed
            // to the encoder.
            string tempENCJSON = MiniJSON.jsonEncode(bh);

            File.WriteAllText(testFolder + bhDest, tempENCJSON);
        }
        if (!File.Exists(testFolder + bpDest))
        {            
            string tempENCJSON = MiniJSON.jsonEncode(bp);

            File.WriteAllText(testFolder + bpDest, tempENCJSON);
        }

        if (!File.Exists(testFolder + bqDest))
        {
            string tempENCJSON = MiniJSON.jsonEncode(bq);

            File.WriteAllText(testFolder + bqDest, tempENCJSON);
        }

        SW.Stop();
        Debug.Log("(old)Encode all json time:" + SW.ElapsedMilliseconds);
        Debug.Log("(old)Object type:" + bp);
    }


    [ContextMenu("NewJSONWriter")]
    public void NewWriter()
    {
        // The same round trip as OldWriter, using fastJSON's Parse and ToJSON and the same output
        // names, so running either method overwrites the other's files.
        System.Diagnostics.Stopwatch SW = new System.Diagnostics.Stopwatch();
        SW.Start();

        string testFolder = "LocalData/SecureDocuments/";
        string testBundleHistoryFileName = "bundle-history.default.general.ggl-hd_pvretc1-2x.json";

        string testBundlePackageFileName = "bundle-package.default.general.ggl-hd_pvretc1-2x.json";

        string testQueueFN = "bundle-queue.default.default.ggl-hd_pvretc1-2x.json";

        object bh = null;
        object bp = null;
        object bq = null;
        if (File.Exists(testFolder + testBundleHistoryFileName))
        {
            string json = File.ReadAllText(testFolder + testBundleHistoryFileName);
            bh = fastJSON.JSON.Parse(json);            
        }
        if (File.Exists(testFolder + testBundlePackageFileName))
        {
            string json = File.ReadAllText(testFolder + testBundlePackageFileName);
            bp = fastJSON.JSON.Parse(json);            
        }

        if (File.Exists(testFolder + testQueueFN))
        {
            string json1 = File.ReadAllText(testFolder + testQueueFN);
            bq = fastJSON.JSON.Parse(json1);            
        }
        SW.Stop();
        Debug.Log("(new)Parse all json time:" + SW.ElapsedMilliseconds);

        string bhDest = "bundle-history.json";
        string bpDest = "bundle-package.json";
        string bqDest = "bundle-queue.json";

        if (File.Exists(testFolder + bhDest))
        {
            File.Delete(testFolder + bhDest);
        }

        if (File.Exists(testFolder + bpDest))
        {
            File.Delete(testFolder + bpDest);
        }

        if (File.Exists(testFolder + bqDest))
        {
            File.Delete(testFolder + bqDest);
        }
        SW.Reset();
        SW.Start();

        if (!File.Exists(testFolder + bhDest))
        {            
            string tempENCJSON = fastJSON.JSON.ToJSON(bh);

            File.WriteAllText(testFolder + bhDest, tempENCJSON);
        }
        if (!File.Exists(testFolder + bpDest))
        {
            // A separate timer for the package file alone, logged in ticks and milliseconds.
            System.Diagnostics.Stopwatch SW1 = new System.Diagnostics.Stopwatch();
            SW1.Start();
            string tempENCJSON = fastJSON.JSON.ToJSON(bp);

            File.WriteAllText(testFolder + bpDest, tempENCJSON);
            SW1.Stop();
            Debug.Log("Write:"+SW1.ElapsedTicks +":"+SW1.ElapsedMilliseconds);
        }

        if (!File.Exists(testFolder + bqDest))
        {
            string tempENCJSON = fastJSON.JSON.ToJSON(bq);

            File.WriteAllText(testFolder + bqDest, tempENCJSON);
        }

        SW.Stop();
        Debug.Log("(new)Encode all json time:" + SW.ElapsedMilliseconds);
        Debug.Log("(new)Object type:" + bp);
    }
#endregion

    #region Predownlod test
    /// <summary>
    /// Check and count run time/ results agaisnt files
    /// </summary>
    [ContextMenu("ParsePackageJSON")]
    public void ParsePackageJSON()
    {
        // Builds a throwaway BundlePackage from the package and history files and times
        // IsDownloadedTag over level-1 to level-59, because the loop stops before 60. It then
        // checks level-60 once and lists the files not yet downloaded.
        System.Diagnostics.Stopwatch SW = new System.Diagnostics.Stopwatch();
        SW.Start();

        string testFolder = "LocalData/SecureDocuments/";
        string testBundleHistoryFileName = "bundle-history.default.general.ggl-hd_pvretc1-2x.json";

        string testBundlePackageFileName = "bundle-package.default.general.ggl-hd_pvretc1-2x.json";

        string testQueueFN = "bundle-queue.default.default.ggl-hd_pvretc1-2x.json";

        object bh = null;
        object bp = null;
        object bq = null;
        object parsedJSON = null;
        if (File.Exists(testFolder + testBundlePackageFileName))
        {
            // Only the package file's existence is checked. A missing history file throws inside
            // this try, and every exception is caught and ignored, so such a run logs nothing.
            try
            {
                string json = File.ReadAllText(testFolder + testBundlePackageFileName);

                parsedJSON = fastJSON.JSON.Parse(json);
                BundlePackage temp = new BundlePackage();
                temp.SetupPackages(parsedJSON);

                json = File.ReadAllText(testFolder + testBundleHistoryFileName);

                parsedJSON = fastJSON.JSON.Parse(json);
                temp.SetupHistory(parsedJSON);

                System.Diagnostics.Stopwatch SW1 = new System.Diagnostics.Stopwatch();
                SW1.Start();
                for(int i=1;i<60;i++)
                {
                    bool result = temp.IsDownloadedTag("level-"+i.ToString());
                    if(result)
                    {
                    }
                }
                SW1.Stop();
                Debug.Log("Check time:" + SW1.ElapsedTicks + ":" + SW1.ElapsedMilliseconds);

                temp.IsDownloadedTag("level-60");                
                temp.ListFilesNotDownloaded();
            }
            catch (System.Exception)
            {
            }
        }
        else
        {
            Debug.Log("Can't find json");
        }
        SW.Stop();        
    }
    //Compare result (pass)
    [ContextMenu("Check all level tags")]
    public void CheckAllLevelTags()
    {
        // The same setup and level-1 to level-59 timing as ParsePackageJSON, without the level-60
        // check or the file listing.
        System.Diagnostics.Stopwatch SW = new System.Diagnostics.Stopwatch();
        SW.Start();

        string testFolder = "LocalData/SecureDocuments/";
        string testBundleHistoryFileName = "bundle-history.default.general.ggl-hd_pvretc1-2x.json";

        string testBundlePackageFileName = "bundle-package.default.general.ggl-hd_pvretc1-2x.json";

        string testQueueFN = "bundle-queue.default.default.ggl-hd_pvretc1-2x.json";

        object bh = null;
        object bp = null;
        object bq = null;
        object parsedJSON = null;
        if (File.Exists(testFolder + testBundlePackageFileName))
        {
            try
            {
                string json = File.ReadAllText(testFolder + testBundlePackageFileName);

                parsedJSON = fastJSON.JSON.Parse(json);
                BundlePackage temp = new BundlePackage();
                temp.SetupPackages(parsedJSON);

                json = File.ReadAllText(testFolder + testBundleHistoryFileName);

                parsedJSON = fastJSON.JSON.Parse(json);
                temp.SetupHistory(parsedJSON);

                System.Diagnostics.Stopwatch SW1 = new System.Diagnostics.Stopwatch();
                SW1.Start();
                for(int i=1;i<60;i++)
                {
                    bool result = temp.IsDownloadedTag("level-"+i.ToString());
                    if(result)
                    {
                    }
                }
                SW1.Stop();
                Debug.Log("Check time:" + SW1.ElapsedTicks + ":" + SW1.ElapsedMilliseconds);
                
            }
            catch (System.Exception)
            {
            }
        }
        else
        {
            Debug.Log("Can't find json");
        }
        SW.Stop();
    }

    [ContextMenu("Init BundlePackage")]
    public void InitBundlePackage()
    {
        // Loads the package and history files into BP, which the queue commands below require.
        // There is no try block here, so a missing history file or an unexpected JSON shape raises
        // an exception to the caller.
        string testFolder = "LocalData/SecureDocuments/";
        string testBundleHistoryFileName = "bundle-history.default.general.ggl-hd_pvretc1-2x.json";

        string testBundlePackageFileName = "bundle-package.default.general.ggl-hd_pvretc1-2x.json";

        string testQueueFN = "bundle-queue.default.default.ggl-hd_pvretc1-2x.json";
        testQueueFN = "bundle-queue.json";


        object bh = null;
        object bp = null;
        object bq = null;
        object parsedJSON = null;
        if (File.Exists(testFolder + testBundlePackageFileName))
        {
            string json = File.ReadAllText(testFolder + testBundlePackageFileName);
            parsedJSON = fastJSON.JSON.Parse(json);
            BundlePackage SP = new BundlePackage();
            SP.SetupPackages(parsedJSON);

            json = File.ReadAllText(testFolder + testBundleHistoryFileName);
            parsedJSON = fastJSON.JSON.Parse(json);
            SP.SetupHistory(parsedJSON);

            // BP is replaced only after both setups succeed, so a failure above leaves any earlier
            // BP in place.
            BP = SP;
            // Both lists are computed for their logged timings and counts, and the file list is
            // then discarded.
            BP.ListFilesNotDownloaded();
                        List<string> passlist = BP.ListTagsNotDownloaded();
                        Debug.Log("Tags:"+passlist.Count);
        }
    }

    /// <summary>
    /// Checks one tag against BP and counts the call; the result is discarded.
    /// </summary>
    public void CheckTag(string tag)
    {
        BP.IsDownloadedTag(tag);
        Count++;
    }

    /// <summary>
    /// Expands a tag into its bundle files on BP's queue. When called from QueueAllTagsForDownload,
    /// this runs on STP worker threads.
    /// </summary>
    public void QueueTagForDownload(string tag)
    {
        BP.EnqueueTagForDownload(tag);
    }

    [ContextMenu("QueueAllTagsForDownload")]
    public void QueueAllTagsForDownload()
    {
        // Starts from an empty queue and an empty pending list, so every missing tag is expanded
        // again.
        BP.ClearDownloadQueue();
        List<string> missingTags = BP.ListTagsNotDownloaded();

        for (int i = 0; i < missingTags.Count; i++)
        {
            // The tag is copied into a loop-local variable so each work item captures its own
            // value. Capturing missingTags[i] would read the shared i after the loop had moved on
            // or ended.
            var tempTag = missingTags[i];
            // Each tag becomes its own work item. A file shared by several tags is queued only
            // once, because EnqueueFileForDownload skips names that are already pending.
            STP.QueueWorkItem(()=>{
                    QueueTagForDownload(tempTag);
                });
        }
    }

    public void DownloadFile(string fn)
    {
        // Simulates a download by sleeping 500 to 1999 ms, since Next excludes its upper bound. It
        // then drops the file from the pending list, so the file can be queued again and the saved
        // queue file no longer lists it.
        System.Random rand = new System.Random();
        System.Threading.Thread.Sleep(rand.Next(500,2000));
        BP.RemoveFileFromQueue(fn);
    }

    [ContextMenu("StartFakeDownloadProgress")]
    public void StartFakeDownload()
    {          
        // Drains the queue on the calling thread and hands each name to STP2. The loop ends as
        // soon as the queue is empty, not when the simulated downloads finish, and work items
        // still running on STP may add more files after it returns.
        while (BP.QueueCount > 0)
        {
            string fn = BP.DequeueFileForDownload();
            // fn is declared inside the loop, so each closure gets its own file name.
            STP2.QueueWorkItem(()=>{
                    DownloadFile(fn);            
                });
        }
    }

    [ContextMenu("CheckDownloadQueueCount")]
    public void CheckDownloadQueueCount()
    {
        Debug.Log("Queue count:"+BP.QueueCount);
    }

    [ContextMenu("CheckSerialization")]
    public void CheckSerialization()
    {
        BP.SerializeQueue();
    }
    #endregion

/// <summary>
/// Indexes a bundle package by tag and tracks downloaded and queued files. It is nested in
/// NewBundleUpdateServicePrototyper, which lets it call DictionaryToHashtable without qualifying
/// the name.
/// </summary>
public class BundlePackage
{
    public long BundlePackageSize;
    public string version_hash = string.Empty;
    /// <summary>
    /// The package's files list after conversion; each entry is a Hashtable that holds the "name"
    /// and "tags" keys read by SetupPackages.
    /// </summary>
    private System.Collections.Generic.List<object> FileList;
    /// <summary>
    /// Maps each tag name to a List&lt;string&gt; of bundle file names in package order. It stays
    /// null until SetupPackages receives a Dictionary&lt;string, object&gt;, and the lookup methods
    /// below need it set.
    /// </summary>
    public System.Collections.Hashtable TagToBunMapping;
    /// <summary>
    /// The history file converted to a Hashtable; only its keys are read, as the names of
    /// downloaded files.
    /// </summary>
    public System.Collections.Hashtable DownloadHistory;

    /// <summary>
    /// Guards the lookups in IsDownloadedTag, while QueueLock guards RuntimeQueue and History.
    /// </summary>
    private object HashLock = new object();
    private object QueueLock = new object();

    /// <summary>
    /// Files waiting to be handed out by DequeueFileForDownload.
    /// </summary>
    private Queue<string> RuntimeQueue = new Queue<string>();
    /// <summary>
    /// Every file name queued and not yet removed by RemoveFileFromQueue, including names already
    /// dequeued. This list blocks duplicates and is what SerializeQueue saves.
    /// </summary>
    private List<string> History = new List<string>();
    /// <summary>
    /// Measures the time since the queue was last found empty; used by EnqueueFileForDownload.
    /// </summary>
    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
    /// <summary>
    /// Build dictionary for all tags
    /// </summary>
    /// <param name="parsedJSON"></param>
    public void SetupPackages(object parsedJSON)
    {
        System.Diagnostics.Stopwatch SW1 = new System.Diagnostics.Stopwatch();
        if (parsedJSON is Dictionary<string, object>)
        {
            Dictionary<string, object> temp1 = (Dictionary<string, object>)parsedJSON;

            // Throws if the root has no "files" entry or that entry is not a List<object>.
            List<object> tempL = (List<object>)temp1["files"];
            for (int i = 0; i < tempL.Count; i++)
            {
            }
            SW1.Start();
            // The conversion replaces each dictionary inside "files" in place, which is why the
            // entries are cast to Hashtable below.
            Hashtable test1 = DictionaryToHashtable((IDictionary)parsedJSON);
            SW1.Stop();

            List<object> tempGO = (List<object>)test1["files"];
            FileList = tempGO;

            SW1.Reset();
            SW1.Start();
            TagToBunMapping = new Hashtable();
            // Example: a.bun tagged [level-1, common] and b.bun tagged [common] give level-1
            // mapped to [a.bun] and common mapped to [a.bun, b.bun]. A file that lists the same
            // tag twice appears twice in that tag's list.
            for (int i = 0; i < tempGO.Count; i++)
            {
                Hashtable tempObj = (Hashtable)tempGO[i];
                List<object> tempL3 = (List<object>)tempObj["tags"];
                string tempFN = tempObj["name"].ToString();
                foreach (object o in tempL3)
                {

                    if (TagToBunMapping.ContainsKey(o.ToString()))
                    {
                        List<string> tempFileList = (List<string>)TagToBunMapping[o.ToString()];
                        tempFileList.Add(tempFN);

                    }
                    else
                    {
                        List<string> tempFileList = new List<string>();
                        tempFileList.Add(tempFN);
                        TagToBunMapping[o.ToString()] = tempFileList;
                    }
                }
            }
            SW1.Stop();
        }
        else if (parsedJSON is Hashtable)
        {
            Debug.Log("Converting to dictionary");
            SW1.Start();

            SW1.Stop();
            Debug.Log("Convert Time:" + SW1.ElapsedTicks + ":" + SW1.ElapsedMilliseconds);
        }
    }

    /// <summary>
    ///  Jotted down a list of downloaded files
    /// </summary>
    /// <param name="parsedJSON"></param>
    public void SetupHistory(object parsedJSON)
    {
        System.Diagnostics.Stopwatch SW1 = new System.Diagnostics.Stopwatch();
        if (parsedJSON is Dictionary<string, object>)
        {
            SW1.Start();
            // The outer class's static converter is called here with a qualified name.
            // DownloadHistory is replaced only when the input is a Dictionary<string, object>;
            // otherwise the previous value stays.
            Hashtable test1 = NewBundleUpdateServicePrototyper.DictionaryToHashtable((IDictionary)parsedJSON);
            SW1.Stop();
            foreach (DictionaryEntry de in test1)
            {

            }

            DownloadHistory = test1;
        }
    }

    /// <summary>
    ///  Check if all Bundles for this tag have already been downloaded and saved
    /// </summary>
    /// <param name="tag"></param>
    /// <returns></returns>
    public bool IsDownloadedTag(string tag)
    {
        // A tag counts as downloaded only if it is known and every one of its files is a key in
        // DownloadHistory; an unknown tag returns false. Example: common mapped to [a.bun, b.bun]
        // with only a.bun in history returns false at b.bun, and that early return still releases
        // the lock.
        lock (HashLock)
        {
            bool result = false;
            if (TagToBunMapping.ContainsKey(tag))
            {
                List<string> fns = (List<string>)TagToBunMapping[tag];
                for (int i = 0; i < fns.Count; i++)
                {
                    string fn = fns[i];
                    bool tempIsDownloaded = DownloadHistory.ContainsKey(fn);
                    if (!tempIsDownloaded)
                    {
                        return false;
                    }
                }
                result = true;
            }
            return result;
        }
    }

    public bool IsDownloadedTags(params string[] tags)
    {
        // Returns true for an empty argument list. It stops at the first tag that is not fully
        // downloaded, and an unknown tag counts as not downloaded.
        bool result = true;
        foreach (string s in tags)
        {
            if (!IsDownloadedTag(s))
            {
                return false;
            }
        }

        return result;
    }

    public bool IsDownloadedFile(string fn)
    {
        return DownloadHistory.ContainsKey(fn);
    }

    public bool IsTagExists(string tag)
    {
        return TagToBunMapping.ContainsKey(tag);
    }

    public List<string> ListFilesNotDownloaded()
    {
        System.Diagnostics.Stopwatch sw1 = new System.Diagnostics.Stopwatch();
        sw1.Start();
        // Collects the files that are missing from history, taken from every incomplete tag, each
        // listed once because checkRepeat drops names shared by several tags. The order follows
        // the Hashtable's key enumeration, then each tag's file order. Example: tags x [a, b] and
        // y [c, b] with a downloaded give [b, c] if x comes first and [c, b] if y does.
        List<string> filesNotDownloaded = new List<string>();
        Dictionary<string, string> checkRepeat = new Dictionary<string, string>();
        foreach (string tag in TagToBunMapping.Keys)
        {
            if (!IsDownloadedTag(tag))
            {
                List<string> fns = (List<string>)TagToBunMapping[tag];
                foreach (string fn in fns)
                {
                    if (!checkRepeat.ContainsKey(fn) && !IsDownloadedFile(fn))
                    {
                        checkRepeat.Add(fn, fn);
                        filesNotDownloaded.Add(fn);
                    }
                }
            }
        }
        sw1.Stop();
        Debug.Log("List time:" + sw1.ElapsedTicks + ":" + sw1.ElapsedMilliseconds + ":" + checkRepeat.Count);
        return filesNotDownloaded;
    }

    public List<string> ListTagsNotDownloaded()
    {
        // Returns every tag for which IsDownloadedTag is false, in Hashtable key order; the log
        // line reports the count.
        List<string> tagsNotDownloaded = new List<string>();
        Dictionary<string, string> checkRepeat = new Dictionary<string, string>();
        System.Diagnostics.Stopwatch listSW = new System.Diagnostics.Stopwatch();
        listSW.Start();

        foreach (string tag in TagToBunMapping.Keys)
        {
            if (!IsDownloadedTag(tag))
            {
                if (!checkRepeat.ContainsKey(tag))
                {
                    checkRepeat.Add(tag, tag);
                    tagsNotDownloaded.Add(tag);
                }
            }
        }

        listSW.Stop();
        Debug.Log("List tags time:" + listSW.ElapsedTicks + ":" + listSW.ElapsedMilliseconds + ":" + checkRepeat.Count);
        return tagsNotDownloaded;
    }

    /// <summary>
    /// Save all bundle file that is require for downloading this tag into the queue
    /// the filename will be converted into a full path filepath
    /// </summary>
    /// <param name="tag"></param>
    public void EnqueueTagForDownload(string tag)
    {
        if (TagToBunMapping.ContainsKey(tag))
        {
            List<string> fns = (List<string>)TagToBunMapping[tag];
            for (int i = 0; i < fns.Count; i++)
            {
                EnqueueFileForDownload(fns[i]);
            }
        }
    }

    public void EnqueueFileForDownload(string filename)
    {
        // The timer restarts whenever an enqueue finds the queue empty; this check runs before the
        // lock is taken.
        if (RuntimeQueue.Count == 0)
        {
            sw.Reset();
            sw.Start();
        }
        lock (QueueLock)
        {
            // History, not RuntimeQueue, decides duplicates, so a file that was dequeued but not
            // yet removed by RemoveFileFromQueue is not queued again. Contains scans the list, so
            // each call costs time proportional to the number of pending names.
            if (!History.Contains(filename))
            {
                RuntimeQueue.Enqueue(filename);
                History.Add(filename);

                // Each accepted file rewrites the whole pending list to disk while the lock is
                // held, so other enqueues and removals wait for that write.
                SerializeQueue();
                // Logs the elapsed time once the queue reaches exactly this count.
                if (RuntimeQueue.Count == 3771)
                {
                    sw.Stop();
                    Debug.Log("Total time taken:" + sw.ElapsedMilliseconds);
                }
            }


        }

    }

    public string DequeueFileForDownload()
    {
        // Returns string.Empty when the queue is empty. A dequeued name stays in History until
        // RemoveFileFromQueue removes it.
        string result = string.Empty;
        lock (QueueLock)
        {
            if (RuntimeQueue.Count > 0)
            {
                result = RuntimeQueue.Dequeue();
            }
        }

        return result;
    }
    public void RemoveFileFromQueue(string fn)
    {
        lock (QueueLock)
        {
            // Removes the name only from History; the file has already left RuntimeQueue through
            // DequeueFileForDownload. Removing a name that is not present changes nothing, and the
            // file is saved either way.
            History.Remove(fn);
            SerializeQueue();
        }        
    }

    public void ClearDownloadQueue()
    {
        // Empties both the queue and the pending list. The saved file is not rewritten here, so it
        // keeps the old list until the next enqueue or removal.
        RuntimeQueue.Clear();
        History.Clear();
    }
    public int QueueCount
    {
        get
        {
            return RuntimeQueue.Count;
        }
    }

    public void SerializeQueue()
    {
        // Writes History as a JSON array of strings to a fixed relative path, replacing any
        // existing file; the path resolves against the process's working directory.
        string filename = "LocalData/SecureDocuments/" + "bundle-queue.json";
        string json1 = fastJSON.JSON.ToJSON(History);
        using ( StreamWriter localFile = File.CreateText(filename))
        {
            localFile.Write(json1);
        }
    }

    public void DeserializeQueue()
    {
        string filename = "LocalData/SecureDocuments/" + "bundle-queue.json";
        // Expects the file to hold a JSON array that fastJSON parses into an ArrayList of strings;
        // any other shape makes the casts throw. The queue is rebuilt in saved order, so files
        // that were in flight when the list was saved are queued again.
        string json = File.ReadAllText(filename);
        History = new List<string>((string[])((ArrayList)fastJSON.JSON.Parse(json)).ToArray(typeof(string)));
        RuntimeQueue.Clear();
        for (int i = 0; i < History.Count; i++)
        {
            RuntimeQueue.Enqueue(History[i]);
        }
    }

}
}
