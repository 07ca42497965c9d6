/*
 * Sorts bundles into three download streams and downloads the bundles of one type. A table maps
 * each bundle type string to a stream, and each stream has its own list of bundle files.
 * GetDownloadStreamType turns a bundle's types into a stream, and GetDownloadList uses that stream
 * to pick one of the shared lists. DownloadBundleByType passes a callback to DownloadBundle. The
 * callback fills _downloadList with the bundles of that type and publishes a fresh progress record
 * in the Verifying state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvdaFen.Net.Datamodel;

using UnityEngine;

using EvdaFen.Threading;

namespace EvdaFen.WebService {
    //
    // This is an example of extended BundleUpdateService
    //
    public class ExtendedBundleUpdateService : BundleUpdateService<ExtendedBundleUpdateService> {

        public enum DownloadStreamTypes {
            Primary,
            Secondary,
            Tertiary,
        }

        /// <summary>
        /// Keys are compared by exact string equality, so "Initial" or "initial " falls through to
        /// the Primary default.
        /// </summary>
        protected Dictionary<string, DownloadStreamTypes> downloadStreamAndBundleTypes = new Dictionary<string, DownloadStreamTypes>() {
            
            { "initial", DownloadStreamTypes.Primary },
            { "level", DownloadStreamTypes.Primary },

            { "common", DownloadStreamTypes.Secondary },
            { "special", DownloadStreamTypes.Secondary },

            { "ondemand", DownloadStreamTypes.Tertiary },
        };

        /// <summary>
        /// Each stream owns one list. GetDownloadList returns these instances themselves, so
        /// anything added through it stays in this dictionary.
        /// </summary>
        protected Dictionary<DownloadStreamTypes, List<BundleFileInfo>> downloadLists = new Dictionary<DownloadStreamTypes, List<BundleFileInfo>>() {
            { DownloadStreamTypes.Primary, new List<BundleFileInfo>() },
            { DownloadStreamTypes.Secondary, new List<BundleFileInfo>() },
            { DownloadStreamTypes.Tertiary, new List<BundleFileInfo>() },
        };

        /// <summary>
        /// The dictionary entries form the outer loop and the types the inner one. When types name
        /// two streams, the first match in dictionary enumeration decides, not the order of the
        /// arguments. A null, empty or unknown set, such as {"unknown"}, falls back to Primary.
        /// </summary>
        protected DownloadStreamTypes GetDownloadStreamType(params string[] types) {

            if (types != null && types.Length > 0) {

                foreach (KeyValuePair<string, DownloadStreamTypes> pair in downloadStreamAndBundleTypes) {
                    foreach (string str in types) {

                        if (pair.Key.Equals(str)) {
                            return pair.Value;
                        }
                    }
                }
            }

            return DownloadStreamTypes.Primary;
        }

        protected List<BundleFileInfo> GetDownloadList(BundleFileInfo bi) {

            // A bundle with no Types list is treated like one with unmatched types and lands in
            // the Primary list.
            if (bi.Types == null) {
                return downloadLists[GetDownloadStreamType()];
            }

            return downloadLists[GetDownloadStreamType(bi.Types.ToArray())];
        }

        protected List<BundleFileInfo> GetDownloadList(params string[] types) {
            return downloadLists[GetDownloadStreamType(types)];
        }

        /// <summary>
        /// A null or empty type returns every bundle. Otherwise a bundle is kept only if its Types
        /// list contains the exact string.
        /// </summary>
        public List<BundleFileInfo> GetAllBundlesByType(string type) {

            List<BundleFileInfo> allBundles = BundleUpdateInfo.GetOrCreate(this, DefaultTag).GetAllBundles();

            if (string.IsNullOrEmpty(type)) {
                return allBundles;
            }

            return allBundles.FindAll((BundleFileInfo bi) => { 
                return bi.Types != null && bi.Types.Count > 0 && bi.Types.Contains(type);
            });
        }

        public void StartInitialDownload() {
            DownloadBundleByType("initial");
        }

        /// <summary>
        /// DownloadBundle receives a callback rather than a list, so the type filter is applied
        /// when DownloadBundle invokes it.
        /// </summary>
        public void DownloadBundleByType(string type) {

            DownloadBundle(() => { 
            
                GetDownloadListAndBundleHistoryByType(type);
                return;
            });
        }


        /// <summary>
        /// _downloadList holds only the typed subset. TotalCount and TotalSize still describe the
        /// whole update info, so FilesToProcess can be smaller than TotalCount. CurrentProgress and
        /// OverallProgress end up referring to the same object.
        /// </summary>
        protected void GetDownloadListAndBundleHistoryByType(string type) {

            _downloadList = BundleUpdateInfo.GetDownloadListByType(BundleHistoryInfo, type);

            BundleUpdateProgress progress = new BundleUpdateProgress();
            progress.State = BundleUpdateProgressState.Verifying;
            progress.TotalCount = BundleUpdateInfo.Count;
            progress.TotalSize = BundleUpdateInfo.Size;
            progress.FilesToProcess = _downloadList.Count;

            CurrentProgress = progress;
            OverallProgress = CurrentProgress;
        }
    }
}
