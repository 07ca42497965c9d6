/*
 * Types for describing server bundles and tracking which ones are stored locally. BundleFileInfo
 * holds one bundle's metadata, with helpers that match tags and types. BundleHistoryInfo maps
 * bundle names to MD5 strings, where a null value marks a pending bundle; instances are shared per
 * file name through Get. Every mutating method replaces or edits the map under a lock and then
 * rewrites the whole file as JSON through Save. Load repairs a file whose text does not end in a
 * closing brace before parsing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using EvdaFen;
using EvdaFen.Net.Datamodel;
using EvdaFen.IO;
using fastJSON;

namespace EvdaFen.WebService
{
    [Serializable]
    public class BundleFileInfo
    {
        public string Name;
        public long Size;
        public string Md5;
        public string FilePath = string.Empty;
        public bool DirectMode;
        public List<string> Tags;
        public List<string> Types;
        public int Priority;

        /// <summary>
        /// Tags and Types must both be non-null here, because ToArray is called on each.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Name = {0} Size = {1} MD5 = {2} DirectMode = {3} Tags = {4} Types = {5} FilePath = {6}", Name, Size, Md5, DirectMode, string.Join(",", Tags.ToArray()), string.Join(",", Types.ToArray()), FilePath);
        }

        public bool ContainsTag(string tag)
        {
            return ContainsTag(Tags, tag);
        }

        public bool ContainsTags(IEnumerable<string> tags, int minimumMatches = 1)
        {
            return ContainsTags(Tags, tags, minimumMatches);
        }

        public bool ContainsType(string type)
        {
            return ContainsTag(Types, type);
        }

        /// <summary>
        /// The argument order is reversed from ContainsTags: the given types are iterated, and each
        /// is looked up in Types.
        /// </summary>
        public bool ContainsTypes(IEnumerable<string> types, int minimumMatches = 1)
        {
            return ContainsTags(types, Types, minimumMatches);
        }

        /// <summary>
        /// Null or empty input tags and entries are never matched, and comparison uses
        /// string.Equals (exact match). The scan is linear and stops at the first hit.
        /// </summary>
        public static bool ContainsTag(IEnumerable<string> tags, string tag)
        {
            if (tags != default(IEnumerable<string>) && string.IsNullOrEmpty(tag) == false)
            {
                foreach (string t in tags)
                {
                    if (String.IsNullOrEmpty(t)) continue;

                    if (t.Equals(tag)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts the elements of tags1 that appear in tags2 and returns true as soon as the count
        /// reaches minimumMatches. For example, tags1 {a,b,c}, tags2 {b,c} and minimum 2 give
        /// counts 0, 1, 2, so the result is true at c. Duplicates in tags1 are counted each time,
        /// and a null or empty tags1 gives false.
        /// </summary>
        public static bool ContainsTags(IEnumerable<string> tags1, IEnumerable<string> tags2, int minimumMatches = 1)
        {
            if (tags1 != default(IEnumerable<string>))
            {
                var count = 0;
                foreach (var countag in tags1)
                {
                    if (ContainsTag(tags2, countag))
                    {
                        count++;
                    }
                    if (count == minimumMatches) return true;
                }
            }
            return false;
        }
    }

    public class BundleHistoryInfo : IDisposable
    {
        /// <summary>
        /// Maps bundle names to MD5 strings. A key with a null value is a bundle known to exist but
        /// not yet confirmed locally.
        /// </summary>
        public Hashtable md5Map = new Hashtable();

        /// <summary>
        /// One shared instance per file name, keyed by the name passed to Get rather than the
        /// resolved path.
        /// </summary>
        private static Dictionary<string, BundleHistoryInfo> _BundleHistoryInfos;

        /// <summary>
        /// Resolved through StoragePath's secure document path, and left null for instances made by
        /// Create.
        /// </summary>
        private string filepath;

        /// <summary>
        /// With an empty name, nothing is loaded and the map stays empty.
        /// </summary>
        private BundleHistoryInfo(string filename)
        {
            if (string.IsNullOrEmpty(filename) == false)
            {
                filepath = StoragePath.Instance.GetSecureDocumentPath(filename);
                Load();
            }
        }

        /// <summary>
        /// Returns the cached instance for a file name. It creates and loads one from disk on first
        /// use, or again after Dispose has cleared the map.
        /// </summary>
        public static BundleHistoryInfo Get(string filename)
        {
            if (_BundleHistoryInfos == default(Dictionary<string, BundleHistoryInfo>))
            {
                _BundleHistoryInfos = new Dictionary<string, BundleHistoryInfo>();
            }
            lock (_BundleHistoryInfos)
            {
                // creates a missing BundleHistoryInfo, or a fresh one for a disposed instance
                if (_BundleHistoryInfos.ContainsKey(filename) == false || _BundleHistoryInfos[filename].md5Map == default(Hashtable))
                {
                    _BundleHistoryInfos[filename] = new BundleHistoryInfo(filename);
                }
                return _BundleHistoryInfos[filename];
            }
        }

        /// <summary>
        /// Creates a detached instance that is not cached and has no file path. A null or empty
        /// json leaves its map empty.
        /// </summary>
        public static BundleHistoryInfo Create(string json = default(string))
        {
            var instance = new BundleHistoryInfo(default(string));
            instance.LoadJson(json);
            return instance;
        }

        /// <summary>
        /// Returns a copied array taken under the lock, so callers can enumerate it while the map
        /// changes. Non-string keys are skipped.
        /// </summary>
        public IEnumerable<string> FileNames
        {
            get
            {
                var items = new List<string>();
                lock (md5Map)
                {
                    foreach (var item in md5Map.Keys)
                    {
                        if (item is string && item != default(string))
                        {
                            items.Add(item.ToString());
                        }
                    }
                }
                return items.ToArray();
            }
        }

        /// <summary>
        /// True only when at least one entry exists and none is pending. For example, {a:"x"} gives
        /// true, {a:"x", b:null} gives false and {} gives false.
        /// </summary>
        public bool IsReady
        {
            get
            {
                lock (md5Map)
                {
                    return md5Map.Count > 0 && ! md5Map.ContainsValue(default(string));
                }
            }
        }

        /// <summary>
        /// Returns null both for unknown names and for pending entries; IsDownloaded tells these
        /// apart by key presence.
        /// </summary>
        public string GetMd5(string bundleName)
        {
            lock (md5Map)
            {
                if (md5Map.ContainsKey(bundleName) == false)
                {
                    return default(string);
                }
                return (string) md5Map[bundleName];
            }
        }

        /// <summary>
        /// An empty or null MD5 removes the entry entirely instead of storing a pending null.
        /// </summary>
        public void SetOrRemoveMd5(string bundleName, string md5)
        {
            if (string.IsNullOrEmpty(md5))
            {
                RemoveMd5(bundleName);
            }
            else
            {
                SetMd5(bundleName, md5);
            }
        }

        /// <summary>
        /// Each call rewrites the whole file.
        /// </summary>
        public void SetMd5(string bundleName, string md5)
        {
            lock (md5Map)
            {
                md5Map[bundleName] = md5;
            }
            Save();
        }

        public void RemoveMd5(string bundleName)
        {
            lock (md5Map)
            {
                md5Map.Remove(bundleName);
            }
            Save();
        }

        /// <summary>
        /// Reset Hash MD5 Mapping with null values.
        /// 
        /// You can use this after pulling a new app.version or on "checkForUpdate" to check crosscheck logic for the current device data related to the bundle download state.
        /// </summary>
        /// <param name="bundleInfos"></param>
        public void Reset(List<BundleFileInfo> bundleInfos)
        {
            // The map is rebuilt from the list, so names absent from it are dropped and duplicate
            // names collapse into one entry. Every value becomes null, so IsReady is false until
            // checksums are set again.
            lock (md5Map)
            {
                md5Map = new Hashtable();
                foreach (BundleFileInfo bundleInfo in bundleInfos)
                {
                    md5Map[bundleInfo.Name] = default(string);
                }
            }
            Save();
        }

        public void Sync(List<BundleFileInfo> bundleInfos)
        {
            // The new map is built outside the lock, and each GetMd5 call locks on its own. For
            // example, stored {a:"1", b:"2", c:"3"} with server entries a="1" and b="9" becomes
            // {a:"1", b:null}, and c is dropped.
            var newMd5Map = new Hashtable();
            foreach (BundleFileInfo bundleInfo in bundleInfos)
            {
                // Bundles whose server MD5 differs or is missing are marked pending.
                // Bundles whose MD5 matches keep their stored checksum.
                if (string.IsNullOrEmpty(bundleInfo.Md5) || !bundleInfo.Md5.Equals(GetMd5(bundleInfo.Name)))
                {
                    newMd5Map[bundleInfo.Name] = default(string);
                }
                else
                {
                    newMd5Map[bundleInfo.Name] = bundleInfo.Md5;
                }
            }
            lock (md5Map)
            {
                md5Map = newMd5Map;
            }
            Save();
        }

        /// <summary>
        /// Reset current bundleHistoryInfos with different ones
        /// </summary>
        /// <param name="bundleHistoryInfos">EvdaFen.WebService.BundleHistoryInfo</param>
        public void Reset(BundleHistoryInfo bundleHistoryInfos)
        {
            var h = new Hashtable();
            lock (md5Map)
            {
                // Only the current keys are kept, and keys found only in the other history are
                // ignored. For example, current {a:"1", b:"2"} with other {a:"1", b:"5", c:"7"}
                // becomes {a:"1", b:null}.
                foreach (var item in md5Map.Keys)
                {
                    var key = item as string;
                    // GetMd5 locks md5Map again on the same thread; C# locks are re-entrant, so
                    // this does not block.
                    var currentValue = GetMd5(key);
                    var testValue = bundleHistoryInfos.GetMd5(key);
                    // An entry is cleared to null when the other history differs from it or lacks it.
                    // An entry is kept only when the other history has the same, non-empty MD5.
                    if (string.IsNullOrEmpty(testValue) || !testValue.Equals(currentValue))
                    {
                        h[key] = default(string);
                    }
                    else
                    {
                        h[key] = currentValue;
                    }
                }
                md5Map = h;
            }
            Save();
        }

        private void Load()
        {
            // If the file is missing, the map is left as it is.
            if (File.Exists(filepath))
            {
                string json = File.ReadAllText(filepath);

                // Handles a truncated file. Trailing lines that lack exactly four double quotes
                // are cut from the end by their length until one with four is reached. The last
                // remaining character is then dropped and a closing brace appended. A single-line
                // file is passed on unchanged.
                if (json.EndsWith("}") == false)
                {
                    string[] lines = File.ReadAllLines(filepath);
                    if (lines.LongLength > 1)
                    {
                        string lastLine = lines[lines.LongLength - 1];
                        if (lastLine.Count(x => x.Equals('"')) != 4)
                        {
                            for (long i = lines.LongLength - 1; i >= 0; i--)
                            {
                                string line = lines[i];
                                if (line.Count(x => x.Equals('"')) == 4)
                                    break;

                                json = json.Remove(json.Length - line.Length);
                            }
                        }
                        json = json.Remove(json.Length - 1);
                        json += "}";
                    }
                }

                LoadJson(json);
            }
        }

        public void LoadJson(string json)
        {
            if (string.IsNullOrEmpty(json) == false)
            {
                lock (md5Map)
                {
                    md5Map = LoadJsonToHashTable(json);
                }
            }
        }

        /// <summary>
        /// A parse error is logged and yields an empty table, and JSON that is not an object also
        /// yields an empty table. LoadJson therefore replaces the map with an empty one in both
        /// cases.
        /// </summary>
        public Hashtable LoadJsonToHashTable(string json)
        {
            var result = new Hashtable();

            try
            {
                result = JSON.Parse(json) as Hashtable ?? new Hashtable();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return result;
        }

        /// <summary>
        /// Serializes the whole map and overwrites the file. It tries up to ten times, logs a
        /// warning on each failure and an error after the last one, and never throws to the caller.
        /// </summary>
        private void Save()
        {
            lock (md5Map)
            {
                int attempts = 0;
                var exception = default(Exception);
                while (attempts < 10)
                {
                    attempts++;
                    try
                    {
                        var json = fastJSON.JSON.ToNiceJSON(md5Map);
                        using (StreamWriter outfile = File.CreateText(this.filepath))
                        {
                            outfile.Write(json);
                        }
                        exception = default(Exception);
                        return;
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        EvdaFenDebugTrace.TaggedWarning(GetType().Name, e.ToString(), e);
                    }
                }

                if (exception != default(Exception))
                {
                    EvdaFenDebugTrace.TaggedError(GetType().Name, exception.ToString(), exception);
                }
            }
        }

        public void Dispose()
        {
            // After Dispose, any member that locks md5Map will throw; Get loads a fresh instance from the file.
            md5Map = (Hashtable) null;
        }

        /// <summary>
        /// True for any key in the map, including pending entries whose value is null.
        /// </summary>
        public bool IsDownloaded(string fn)
        {
            lock (md5Map)
            {
                return md5Map.ContainsKey(fn);
            }
        }
    }
}
