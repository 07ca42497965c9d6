/*
 * Keeps, per tag, the list of downloadable bundle files described by a packing list, persists it
 * as JSON on disk, and answers which bundles still need downloading. Instances are cached in a
 * static map by tag through GetOrCreate. A new instance either applies a supplied packing list and
 * saves it, or loads the last saved copy. SetPackingList merges incoming entries into
 * _bundleUpdateList, Save writes them back through GetPackingList, and Load reads the file and
 * feeds it into SetPackingList again. When the service's UseNewBundleUpdateService flag is set,
 * packing lists go to its nbus object instead of being merged here.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using fastJSON;
using System.Collections.Generic;
using UnityEngine;
using EvdaFen.IO;

namespace EvdaFen.WebService {
    public class BundleUpdateInfo : IDisposable {

        /// <summary>
        /// Hash of the applied packing list; SetPackingList compares it with an incoming hash to
        /// recognise a confirmation that carries no file list.
        /// </summary>
        public string VersionHash;
        private string _BaseUrl;
        /// <summary>
        /// Total size taken from the packing list's "size" entry and written back under the same
        /// key by GetPackingList.
        /// </summary>
        public long Size;
        /// <summary>
        /// Written only by SetPackingList, which sets it false on entry and true once a
        /// confirmation or a full list is applied. Missing keys or a conversion error leave it
        /// false. Lists handed to nbus bypass SetPackingList, so they do not update it.
        /// </summary>
        public bool IsValid;

        /// <summary>
        /// Bundle entries keyed by file name. The dictionary object also serves as the lock for
        /// reads and merges, and Dispose sets it to null.
        /// </summary>
        private Dictionary<string, BundleFileInfo> _bundleUpdateList = new Dictionary<string, BundleFileInfo> ();

        /// <summary>
        /// Static cache keyed by tag; shared by every service, and Dispose on any one instance
        /// replaces it with an empty map, so later GetOrCreate calls create fresh instances.
        /// </summary>
        static Dictionary<string, BundleUpdateInfo> _BundleUpdateInfos = new Dictionary <string, BundleUpdateInfo> ();

        /// <summary>
        /// Static, so file reads and writes for all tags share one lock. Monitor locks are
        /// re-entrant, which lets SetPackingList call Load while an outer Load already holds it.
        /// </summary>
        public static object BundleInfoLock = new object ();

        /// <summary>
        /// Supplies the package path used by FilePath and the UseNewBundleUpdateService switch;
        /// Dispose clears it.
        /// </summary>
        public BundleUpdateService BundleUpdateService;

        /// <summary>
        /// Passes no packing list, so construction loads from the saved file.
        /// </summary>
        private BundleUpdateInfo(BundleUpdateService bundleUpdateService, string tag = "general") : this (bundleUpdateService, null, tag)
        {
        }

        private string _tag = "general";

        /// <summary>
        /// BundleUpdateService is assigned first because SetPackingList, Load and the BaseUrl
        /// setter all read it, and _tag is settled before Save or Load build FilePath. A supplied
        /// list is applied and then saved. With no list the saved file is loaded, and if there is
        /// none the instance stays empty.
        /// </summary>
        private BundleUpdateInfo (BundleUpdateService bundleUpdateService, Hashtable packingList, string tag = "general")
        {
            this._tag = "general";
            this.BundleUpdateService = bundleUpdateService;

            // A null or empty tag keeps "general".
            if (!string.IsNullOrEmpty(tag) ) {
                this._tag = tag;
            }

            if (packingList != null) {

                if (this.BundleUpdateService.UseNewBundleUpdateService == true)
                    this.BundleUpdateService.nbus.SetPackingList (packingList);
                else
                    SetPackingList (packingList);

                Save();
            } else {
                Load();
            }
        }

        /// <summary>
        /// When the new service is enabled, the setter ignores the value and stores
        /// HttpRequest.ServerUrl + "bundles/"; otherwise it stores the value as given.
        /// </summary>
        public string BaseUrl {
            get { 
                return _BaseUrl;
            }
            set { 

                if (this.BundleUpdateService.UseNewBundleUpdateService == true)
                    this._BaseUrl = EvdaFen.Net.HttpRequest.ServerUrl + "bundles/";
                else
                    this._BaseUrl = value;


            }
        }


        /// <summary>
        /// The saved JSON for this tag: the service maps the tag to a package path, and StoragePath
        /// turns that into a secure document path. It is recomputed on every access.
        /// </summary>
        private string FilePath {
            get { 
                return StoragePath.Instance.GetSecureDocumentPath (this.BundleUpdateService.GetPackagePath (_tag)); 

            }
        }
   
        /// <summary>
        /// i am keeping this around for backwards-compatible 
        /// reasons in the core game
        /// </summary>
        /// <returns>The or create.</returns>
        /// <param name="packingList">Packing list.</param>
        /// <param name="tag">Tag.</param>
        public static BundleUpdateInfo GetOrCreate( 
            BundleUpdateService bundleUpdateService, 
            Hashtable packingList = null, 
            string tag = "general")
        {
            // Reorders the arguments for the tag-first overload below, which does the lookup.
            return GetOrCreate (bundleUpdateService, tag, packingList);
        }

        /// <summary>
        /// Looks up a tag-specific bundle up to see if it's created, or 
        /// creates one if it's not yet done.  This is so that at run time,
        /// scenes or any other pieces of the game can quickly retreive
        /// tags can be requested at any time, then the EvdaFenApp
        /// can serve up bundle updates/download information
        /// based on the tag - thereby making it very
        /// easy to keep dloading tightly scoped until you need
        /// that content.
        /// </summary>
        /// <returns>The or create.</returns>
        /// <param name="packingList">Packing list.</param>
        /// <param name="tag">Tag.</param>
        public static BundleUpdateInfo GetOrCreate( 
            BundleUpdateService bundleUpdateService, 
            string tag = "general", 
            Hashtable packingList = null)
        {
            // The whole lookup-or-create runs under the cache lock, including construction, which
            // may read or write a file, so concurrent callers with the same tag receive one
            // instance.
            lock (_BundleUpdateInfos) {

                // code to manage multiple tag updates for the same project
                if (_BundleUpdateInfos.ContainsKey(tag)) {

                    // update this tag if the usre is passing changed packinglist
                    if (packingList != null){
                        // Like the constructor, the list goes to nbus when the new service is enabled.
                        if (_BundleUpdateInfos [tag].BundleUpdateService.UseNewBundleUpdateService == true)
                            _BundleUpdateInfos [tag].BundleUpdateService.nbus.SetPackingList (packingList);
                        else
                            _BundleUpdateInfos [tag].SetPackingList (packingList);
                        // Persisted so that a later Load for this tag sees the updated list.
                        _BundleUpdateInfos [tag].Save();
                    }

                    // A cached instance is returned as is; the bundleUpdateService argument is not
                    // used for it.
                    return _BundleUpdateInfos[tag];
                }

                // The key is the tag exactly as passed, so an empty tag is cached under "" while
                // the instance itself uses "general". A null tag has already thrown
                // ArgumentNullException from ContainsKey.
                var newbi = new BundleUpdateInfo (bundleUpdateService, packingList, tag);
                _BundleUpdateInfos [tag] = newbi;
                return _BundleUpdateInfos [tag];
            }
        }

        /**
         * Loads the packing list from the last saved version of the file at the standard file path.
         */
        public void Load()
        {
            // Read once so the existence check, the read and the warnings all use the same path.
            string filePath = FilePath;            
            // A missing file only logs a warning; the current entries stay as they are.
            if (File.Exists(filePath)) {

                lock (BundleInfoLock) {


                    string jsonString = string.Empty;
                    // FileShare.Read lets other readers open the file at the same time but keeps
                    // writers out while it is read.
                    using (Stream fileStream = File.Open (filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (StreamReader reader = new StreamReader (fileStream)) {
                        jsonString = reader.ReadToEnd ();
                    }

                    if(!string.IsNullOrEmpty(jsonString))
                    {
                        Hashtable packingList = null;

                        try {

                            // A parse result that is not a Hashtable becomes null through the as
                            // cast and is reported below as an empty packing list.
                            packingList = JSON.Parse (jsonString) as Hashtable;

                        } catch (System.Exception e) {

                            // Parse errors are logged, not thrown, so a corrupt file leaves the
                            // current state untouched.
                            EvdaFenDebugTrace.TaggedWarning (
                                GetType ().Name, 
                                "BundleUpdateInfo.Load(): error decoding json - {1} ({0})",
                                filePath, e.Message);
                        }

                        // Saved data takes the same path as a fresh list. Save always writes a
                        // size and a files array, so a saved file always takes the full-list
                        // branch of SetPackingList.
                        if (packingList != null) {

                            if (this.BundleUpdateService.UseNewBundleUpdateService == true)
                                this.BundleUpdateService.nbus.SetPackingList (packingList);
                            else
                                SetPackingList (packingList);

                        } else {
                                EvdaFenDebugTrace.TaggedWarning (
                                GetType ().Name, 
                                "BundleUpdateInfo.Load(): packing list is empty ({0})",
                                filePath);
                        }
                    } else {
                        EvdaFenDebugTrace.TaggedWarning (
                            GetType ().Name, 
                            "BundleUpdateInfo.Load(): file is empty ({0})",
                            filePath);
                    }
                }
            } else {
                EvdaFenDebugTrace.TaggedWarning (
                    GetType ().Name, 
                    "BundleUpdateInfo.Load(): file not found ({0})",
                    filePath);
            }
           
        }

        /**
         * Saves the packing list to the standard file path.
         */
        public void Save ()
        {
            // Takes the same static lock as Load, so a save never overlaps a read of any tag's
            // file.
            lock (BundleInfoLock) {
                try
                {
                    // File.CreateText creates or truncates the file, so each save replaces the
                    // previous contents in full.
                    using (StreamWriter fileWriter = File.CreateText(FilePath))
                    {
                        fileWriter.Write(JSON.ToJSON(GetPackingList()));
                    }
                }
                catch (Exception E)
                {
                    // Failures are only logged, so callers such as the constructor and GetOrCreate
                    // carry on with the in-memory list.
                    UnityEngine.Debug.LogError("Exception saving bundle update info!!! " + E.Message);
                }
            }
        }

        /// <summary>
        /// Gathers the distinct tags of all entries in first-seen order. The values are copied
        /// under the lock and walked outside it, and an empty map yields an empty list.
        /// </summary>
        public List<string> GetAllTags ()
        {
            List<string> mergedTags = new List<string> ();
            if (_bundleUpdateList.Values.Count > 0) {
                BundleFileInfo[] bundleValues = null;
                lock (_bundleUpdateList) {
                    bundleValues = new BundleFileInfo[_bundleUpdateList.Values.Count];
                    _bundleUpdateList.Values.CopyTo (bundleValues, 0);
                }

                foreach (var bi in bundleValues) {
                    if (bi == null)
                        continue;

                    foreach (var tag in bi.Tags) {
                        if (!mergedTags.Contains (tag)) {
                            mergedTags.Add (tag);
                        }
                    }
                }
            }

            return mergedTags;
        }

        /// <summary>
        /// Builds the Hashtable that Save serializes, using the keys SetPackingList reads:
        /// version_hash, base_url, size and a files array that is present even when empty. Null
        /// entries are skipped, and null tag or type lists are written as empty arrays.
        /// </summary>
        private Hashtable GetPackingList()
        {
            ArrayList files = new ArrayList();

            lock (_bundleUpdateList) {
                foreach (KeyValuePair<string, BundleFileInfo> kvp in _bundleUpdateList) {
                    BundleFileInfo bundleFileInfo = kvp.Value;

                    if (bundleFileInfo == null)
                        continue;

                    Hashtable fileInfo = new Hashtable();
                    fileInfo.Add("name", bundleFileInfo.Name);
                    fileInfo.Add("size", bundleFileInfo.Size);
                    fileInfo.Add("file_path", bundleFileInfo.FilePath);
                    fileInfo.Add("md5", bundleFileInfo.Md5);
                    fileInfo.Add("direct_mode", bundleFileInfo.DirectMode);
                    fileInfo.Add ("tags", (bundleFileInfo.Tags != null) ? new ArrayList (bundleFileInfo.Tags.ToArray ()) : new ArrayList ());
                    fileInfo.Add ("types", (bundleFileInfo.Types != null) ? new ArrayList (bundleFileInfo.Types.ToArray ()) : new ArrayList ());

                    files.Add(fileInfo);
                }
            }

            Hashtable bundleInfo = new Hashtable();
            bundleInfo.Add( "version_hash", VersionHash );
            // Read through the property, so under the new service this is the URL the setter
            // computed.
            bundleInfo.Add( "base_url", BaseUrl );
            bundleInfo.Add( "size", Size );
            bundleInfo.Add( "files", files );

            return bundleInfo;
        }

        /// <summary>
        /// Applies a server or saved packing list, and needs both version_hash and base_url keys;
        /// without them nothing changes. A list with the current hash and no files is a
        /// confirmation. A list with size and files replaces the header and merges the entries. Any
        /// exception is logged and leaves IsValid false, but header fields assigned before the
        /// failure keep their new values.
        /// </summary>
        private void SetPackingList(Hashtable packingList)
        {
            IsValid = false;
            if (packingList != null)
            {
                if (packingList.ContainsKey("version_hash") && packingList.ContainsKey("base_url"))
                {
                    try
                    {
                        string versionHash = (packingList["version_hash"] != null) ? packingList["version_hash"].ToString() : string.Empty;
                        string baseUrl = (packingList["base_url"] != null) ? packingList["base_url"].ToString() : string.Empty;

                        // Example: with "a1" stored, {version_hash:"a1", base_url:"u"} takes this
                        // branch, while the same hash with a files array takes the next one. A
                        // different hash without size or files matches neither branch and only
                        // leaves IsValid false.
                        if (VersionHash == versionHash && (!packingList.ContainsKey ("files") || packingList ["files"] == null)) {
                            
                            // Runs SetPackingList again on the saved file. That file always has a
                            // files array, so the nested call takes the merge branch instead of
                            // returning here.
                            Load ();

                            if (!string.IsNullOrEmpty (baseUrl))
                                BaseUrl = baseUrl;
                            
                            IsValid = true;

                        } else if (packingList.ContainsKey("size") && packingList.ContainsKey("files")) {

                            VersionHash = versionHash;
                            // An empty base_url keeps the current BaseUrl.
                            if (!string.IsNullOrEmpty(baseUrl))
                                BaseUrl = baseUrl;

                            // Convert.ToInt64 turns a null size into 0 and throws on a non-numeric
                            // string, which lands in the catch below.
                            Size = Convert.ToInt64(packingList["size"]);

                            // A files value that is not an ArrayList leaves the entries untouched,
                            // but the list is still marked valid below.
                            ArrayList files = packingList["files"] as ArrayList;
                            if (files != null)
                            {

                                List<string> availableFileNames = new List<string>();

                                lock (_bundleUpdateList) {
                                    foreach (var fileObj in files) {
                                        Hashtable file = fileObj as Hashtable;
                                        // Entries lacking name, size or md5 are skipped and are
                                        // not counted as available.
                                        if (file != null && file.ContainsKey ("name") && file.ContainsKey ("size") && file.ContainsKey ("md5")) {
                                            availableFileNames.Add (file ["name"].ToString ());
                                            var newBundleFileInfo = new BundleFileInfo () {
                                                Name = file ["name"].ToString (),
                                                Md5 = file ["md5"].ToString (),
                                                Size = Convert.ToInt64 (file ["size"])
                                            };

                                            if (file.ContainsKey ("file_path")) {
                                                newBundleFileInfo.FilePath = file ["file_path"].ToString ();
                                            }

                                            if (file.ContainsKey ("priority")) {
                                                newBundleFileInfo.Priority = Convert.ToInt32 (file ["priority"]);
                                            }

                                            if (file.ContainsKey ("direct_mode")) {
                                                newBundleFileInfo.DirectMode = Convert.ToBoolean (file ["direct_mode"]);
                                            }

                                            if (file.ContainsKey ("tags") && file ["tags"] != null) {
                                                newBundleFileInfo.Tags = new List<string> ();
                                                foreach (var o in file["tags"] as ArrayList) {
                                                    newBundleFileInfo.Tags.Add (o.ToString());
                                                }
                                            }

                                            if (file.ContainsKey ("types") && file ["types"] != null) {
                                                newBundleFileInfo.Types = new List<string> ();
                                                foreach (var o in file["types"] as ArrayList) {
                                                    newBundleFileInfo.Types.Add (o.ToString());
                                                }
                                            }

                                            // An existing entry is updated in place, so references
                                            // already returned by GetBundleInfo or GetAllBundles
                                            // see the new md5, size, flags, tags, types and path.
                                            // Its Priority is not copied, and fields absent from
                                            // the incoming entry take the new object's defaults.
                                            if (_bundleUpdateList.ContainsKey (newBundleFileInfo.Name)) {
                                                _bundleUpdateList [newBundleFileInfo.Name].Md5 = newBundleFileInfo.Md5;
                                                _bundleUpdateList [newBundleFileInfo.Name].Size = newBundleFileInfo.Size;
                                                _bundleUpdateList [newBundleFileInfo.Name].DirectMode = newBundleFileInfo.DirectMode;
                                                _bundleUpdateList [newBundleFileInfo.Name].Tags = newBundleFileInfo.Tags;
                                                _bundleUpdateList [newBundleFileInfo.Name].Types = newBundleFileInfo.Types;
                                                _bundleUpdateList [newBundleFileInfo.Name].FilePath = newBundleFileInfo.FilePath;
                                            } else {
                                                _bundleUpdateList [newBundleFileInfo.Name] = newBundleFileInfo;
                                            }
                                        }
                                    }

                                    // make sure confirmation updates that dont return any filename input 
                                    // besides the version number, just get kept intact
                                    if (availableFileNames.Count > 0 && this.BundleUpdateService.UseNewBundleUpdateService == false) {
                                        // Removes names missing from the incoming list, but only
                                        // when at least one usable entry arrived, so an unusable
                                        // files array keeps the old set. Example: stored A and B
                                        // with incoming A and C leaves A updated, C added and B
                                        // removed. Keys are copied to an array first so the
                                        // dictionary is not changed while it is being enumerated.
                                        string[] orphanedBundleFilenames = _bundleUpdateList.Keys.Where (bundleFilename => !availableFileNames.Contains (bundleFilename)).ToArray ();
                                        foreach (var orphanedFilename in orphanedBundleFilenames) {
                                            _bundleUpdateList.Remove (orphanedFilename);
                                        }
                                    }
                                }
                            }

                            IsValid = true;
                        }
                    }
                    catch (Exception e)
                    {
                        EvdaFenDebugTrace.TaggedError(GetType().Name, "invalid data: {0}", e);
                    }
                }
            }
        }
    
        public int Count {
            get {
                return _bundleUpdateList.Count;
            }
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing; a null name makes the dictionary
        /// throw ArgumentNullException.
        /// </summary>
        public BundleFileInfo GetBundleInfo(string bundleName) {
            BundleFileInfo bInfo;
            bool hasBundle = _bundleUpdateList.TryGetValue(bundleName, out bInfo);
            return (hasBundle == true) ? bInfo : null;
        }

        public bool HasBundleInfo (string bundleName)
        {
            return _bundleUpdateList.ContainsKey (bundleName);
        }

        /// <summary>
        /// Copies the values under the lock so callers can iterate or filter while merges continue;
        /// the BundleFileInfo objects themselves are shared, not copied.
        /// </summary>
        public List<BundleFileInfo> GetAllBundles()
        {
            List<BundleFileInfo> m_BundlesToValidate = new List<BundleFileInfo>();
            lock (_bundleUpdateList) {
                m_BundlesToValidate = new List<BundleFileInfo> (_bundleUpdateList.Values);
            }
            return m_BundlesToValidate;

        }

        /// <summary>
        /// An entry matches when no tags are given or ContainsTags accepts it, and a match is
        /// queued when the history's md5 for its name differs from its own. The method throws only
        /// when nothing matched: tags matching three bundles that are all current return an empty
        /// list, while tags matching none throw. No tags with an empty map also throws.
        /// </summary>
        public List<BundleFileInfo> GetDownloadList(BundleHistoryInfo bundleHistoryInfo, params string[] tags)
        {
            List<BundleFileInfo> downloadList = new List<BundleFileInfo>();

            bool tagFound = false;
            lock (_bundleUpdateList) {
                foreach (BundleFileInfo bi in _bundleUpdateList.Values) {
                    if (tags == null || tags.Length == 0 || bi.ContainsTags (tags)) {
                        tagFound = true;
                        if (bundleHistoryInfo.GetMd5 (bi.Name) != bi.Md5) {
                            downloadList.Add (bi);
                        }
                    }
                }
            }

            if (tagFound) {
                return downloadList;
            } else {
                throw new System.Exception(string.Format("Bundle Tag not found: {0}", (tags != null) ? string.Join(",", tags) : string.Empty));
            }
        }

        /// <summary>
        /// Works like GetDownloadList but matches a single type. Entries with null Types never
        /// match, and a type matching no entry throws.
        /// </summary>
        public List<BundleFileInfo> GetDownloadListByType(BundleHistoryInfo bundleHistoryInfo, string type)
        {
            List<BundleFileInfo> downloadList = new List<BundleFileInfo>();

            bool typeFound = false;
            lock (_bundleUpdateList) {
                foreach (BundleFileInfo bi in _bundleUpdateList.Values) {
                    if (bi.Types != null && bi.Types.Contains (type)) {
                        typeFound = true;
                        if (bundleHistoryInfo.GetMd5 (bi.Name) != bi.Md5) {
                            downloadList.Add (bi);
                        }
                    }
                }
            }

            if (typeFound) {
                return downloadList;
            } else {
                throw new System.Exception(string.Format("Bundle Type not found: {0}", (type != null) ? type : string.Empty));
            }
        }

        /// <summary>
        /// With includeEmptyTypes, entries whose Types is null or empty match any type; otherwise
        /// only entries that list the type match. Filters a snapshot from GetAllBundles.
        /// </summary>
        public List<BundleFileInfo> GetBundlesByType (string type, bool includeEmptyTypes = false)
        {
            if (includeEmptyTypes) {
                return GetAllBundles ().FindAll (delegate(BundleFileInfo bi) {
                    return bi.Types == null || bi.Types.Count == 0 || bi.Types.Contains (type);
                });
            } else {
                return GetAllBundles ().FindAll (delegate(BundleFileInfo bi) {
                    return bi.Types != null && bi.Types.Contains (type);
                });
            }
        }

        /// <summary>
        /// Returns bundles typed "initial" plus every untyped bundle.
        /// </summary>
        public List<BundleFileInfo> GetInitialBundles ()
        {
            return GetBundlesByType ("initial", true);
        }

        /// <summary>
        /// Filters a snapshot and returns an empty list, rather than throwing, when nothing
        /// matches.
        /// </summary>
        public List<BundleFileInfo> GetBundlesByTags (params string[] tags)
        {
            return GetAllBundles ().FindAll (bi => bi.ContainsTags (tags));
        }

        /// <summary>
        /// Resets the static cache to an empty map, which affects every tag instance, not only this one.
        /// </summary>
        public void Dispose()
        {
            // Afterwards the map is null, so any later call on this instance that locks or reads
            // it throws. Other cached instances keep their entries but can no longer be reached
            // through GetOrCreate.
            lock (_bundleUpdateList) {
                if (_bundleUpdateList.Count > 0) {
                    _bundleUpdateList.Clear ();
                }
                _bundleUpdateList = null;
            }

            lock (_BundleUpdateInfos) {
            
                if (_BundleUpdateInfos.Count > 0) {
                    _BundleUpdateInfos.Clear ();
                }
                _BundleUpdateInfos = new Dictionary <string, BundleUpdateInfo> ();
            }

            this.BundleUpdateService = null;
        }

        /// <summary>
        /// Re-reads the saved file through SetPackingList, merging it over the current entries and
        /// pruning names the file lacks when it lists at least one usable entry. A missing file
        /// changes nothing.
        /// </summary>
        public void Reset()
        {
            Load();
        }

    }
}
