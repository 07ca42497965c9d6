/*
 * Keeps the player's wall coverings for each boutique, stored as a JSON array of wallpaper ids,
 * and connects them to the scene's WallpaperController. The constructor builds a lookup from every
 * known wallpaper to a wrapper holding the user's inventory. Init then hands the controller the
 * current boutique's saved layout. A change starts in StartChangeWallpaper, which gives the
 * controller ChangeWallpaper as its callback; that callback applies each wallpaper, saves the new
 * layout under the boutique set by Init, and notifies the contest service. RemapWallpaper carries
 * a saved layout over to a leveled boutique prefab by matching wall positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SellaZo.Models.DB;
using EvdaFen.IO;
using EvdaFen.Data;
using UnityEngine;
using SellaZo.Models;
using Cirrious.CrossCore;

namespace SellaZo.Services {
    /// <summary>
    /// Callers must call Init before anything that saves with the default boutique id, because that
    /// default is read from _currentBoutiqueId.
    /// </summary>
    public class WallpaperService {
        private UserDataService _userDataService;
        private WallpaperController _wallpaperController;
        /// <summary>
        /// Filled once in the constructor, keyed by wallpaper id, and never refreshed afterwards. A
        /// duplicate id in WallpaperList makes Dictionary.Add throw while the service is being
        /// constructed.
        /// </summary>
        private Dictionary<int, OmgWallpaper> _omgWallpaperDict;
        /// <summary>
        /// Loaded lazily from preferences by IsFirstTimeOpenUpdatedBoutique. Only element 0 is
        /// read, as the flag that gates the one-time grid migration.
        /// </summary>
        private List<bool> _IsFirstTimeOpenUpdatedBoutique;
        private Action<bool> _changeWallpaperComplete;
        private Action _onCancelCallback;
        private StatisticsService _statisticsService;
        /// <summary>
        /// The user data service must be stored before LoadOmgwallpapers runs, because that method
        /// reads it through the UserDataService property. FindObjectOfType returns null when no
        /// active WallpaperController exists in the scene.
        /// </summary>
        public WallpaperService(UserDataService userDataService) {
            _userDataService = userDataService;
            LoadOmgwallpapers();
            _wallpaperController = UnityEngine.Object.FindObjectOfType<WallpaperController>();
        }

        /// <summary>
        /// Set by Init. Used as the boutique for SaveWallpaperConfiguration when it gets 0, and by
        /// GetWallpaperDict to find the default wallpaper.
        /// </summary>
        private int _currentBoutiqueId {
            get;
            set;
        }

        public UserDataService UserDataService
        {
           get
            {
                return _userDataService;
            }
        }

        public void Init(int boutiqueId) {
            _currentBoutiqueId = boutiqueId;
            // The list is in the saved grid order, so entry i is the wallpaper of grid slot i.
            _wallpaperController.Init(GetOmgWallpaperListByBoutique(boutiqueId));
        }

        public bool V3Equal(Vector3 a, Vector3 b) {
            // Compares squared distance against 0.0001, so two points match when they are less
            // than 0.01 units apart. This avoids a square root and tolerates float drift between
            // prefabs.
            return Vector3.SqrMagnitude(a - b) < 0.0001;
        }

        public void RemapWallpaper(int boutiqueId, int boutiqueLevel)
        {
            // Returns early on an empty saved grid, because both fallbacks below read the last
            // entry.
            var defWallpapers = GetOmgWallpaperListByBoutique(boutiqueId) as List<OmgWallpaper>;

            if (defWallpapers.Count == 0)
            {
                return;
            }
            // For boutique 3 at level 2, this gives folder "Shop03", then bundle
            // "Project/AssetBundles/Shop03/Shop03" here and
            // "Project/AssetBundles/Shop03/Shop03_L02" for the leveled prefab.
            string folderName = string.Format("Shop{0:00}", boutiqueId);
            var assetBundleName = string.Format("Project/AssetBundles/Shop{0:00}/Shop{0:00}", boutiqueId);
            GameController.Instance.Log("load old: " + assetBundleName);
            // The base prefab is loaded and instantiated only so its wall positions can be read.
            // The loop below drains the loader's enumerator so the bundle is loaded before Prefab
            // is used.
            var prefabLoader = EvdaFen.Loader.PrefabLoader.GetOrCreate(folderName, assetBundleName);
            // load assetBundle
            var en = prefabLoader.Load(true);
            while (en.MoveNext()) { };
            // instantiate boutique      
            var tmpBoutiqueGameObject = UnityEngine.Object.Instantiate(prefabLoader.Prefab) as GameObject;
            // get all wall array positions
            var oldBoutiqueIndexer = tmpBoutiqueGameObject.GetComponentInChildren<BoutiqueIndexer>();

            assetBundleName = string.Format("Project/AssetBundles/Shop{0:00}/Shop{0:00}_L{1:00}", boutiqueId, boutiqueLevel);
            GameController.Instance.Log("load new: " + assetBundleName);
            prefabLoader = EvdaFen.Loader.PrefabLoader.GetOrCreate(folderName, assetBundleName);
            // load assetBundle
            en = prefabLoader.Load(true);
            while (en.MoveNext()) { };
            // instantiate boutique
            var tmpBoutiqueGameObject2 = UnityEngine.Object.Instantiate(prefabLoader.Prefab) as GameObject;
            // set all wall array positions
            var oldBoutiqueIndexer2 = tmpBoutiqueGameObject2.GetComponentInChildren<BoutiqueIndexer>(true);

            // Sized by the leveled prefab's walls and indexed by each wall's WallIndex, so every
            // WallIndex must be below that wall count or the write throws.
            var omgWallpapers = new OmgWallpaper[oldBoutiqueIndexer2.Walls.Length];
            for (int changeIdx = 0; changeIdx < oldBoutiqueIndexer.Walls.Length; changeIdx++)
            {
                for (int objIdx = 0; objIdx < oldBoutiqueIndexer2.Walls.Length; objIdx++)
                {
                    if (V3Equal(oldBoutiqueIndexer.Walls[changeIdx].transform.localPosition, oldBoutiqueIndexer2.Walls[objIdx].transform.localPosition))
                    {
                        // A base wall at index i takes saved entry i only while i is below Count -
                        // 1; otherwise it takes the last entry. With 5 saved entries, walls 0 to 3
                        // keep their own and wall 4 and above all get entry 4.
                        if (defWallpapers.Count - 1 > changeIdx)
                        {
                            omgWallpapers[oldBoutiqueIndexer2.Walls[objIdx].WallIndex] = defWallpapers[changeIdx];
                        }
                        else
                        {
                            omgWallpapers[oldBoutiqueIndexer2.Walls[objIdx].WallIndex] = defWallpapers[defWallpapers.Count - 1];
                        }
                    }
                }
            }
            // Walls of the leveled prefab with no matching position reuse the last saved entry.
            for (int slotIdx = 0; slotIdx < omgWallpapers.Length; slotIdx++)
            {
                if (omgWallpapers[slotIdx] == null)
                {
                    omgWallpapers[slotIdx] = defWallpapers[defWallpapers.Count - 1];
                }
            }
            // clean up
            UnityEngine.Object.DestroyImmediate(tmpBoutiqueGameObject);
            // Both temporary boutiques are destroyed immediately so they never render. UnloadAll
            // is called on the loader obtained last.
            UnityEngine.Object.DestroyImmediate(tmpBoutiqueGameObject2);
            prefabLoader.UnloadAll();
            prefabLoader = null;

            // Passes boutiqueId explicitly, so the remapped grid is written to that boutique
            // rather than to _currentBoutiqueId.
            SaveWallpaperConfiguration(omgWallpapers, boutiqueId);
        }

        public void SetBoutiqueIndexer(BoutiqueIndexer boutiqueIndexer) {
            _wallpaperController.BoutiqueIndexer = boutiqueIndexer;
        }

        public OmgWallpaper GetOmgWallpaper(int wallpaperId) {
            // Returns null after logging when the id is unknown. Callers that build lists from
            // this can therefore hold null entries.
            if (!_omgWallpaperDict.ContainsKey(wallpaperId)) {
                Debug.LogError("Error: OmgWallpaper not found!");
                return null;
            }
            return _omgWallpaperDict[wallpaperId];
        }

        private void LoadOmgwallpapers() {
            _omgWallpaperDict = new Dictionary<int, OmgWallpaper>();
            IList<Wallpaper> wallpapers = UserDataService.WallpaperList;
            foreach (var wallpaper in wallpapers) {
                UserWallpaperInventory userWallpaperInventory = this.UserDataService.GetUserWallpaperInventory(wallpaper.WallpaperId);
                _omgWallpaperDict.Add(wallpaper.WallpaperId, new OmgWallpaper(wallpaper, userWallpaperInventory));
            }
        }

        /// <summary>
        /// Reads the boutique's WallpaperIdGrid JSON and maps each id to its wrapper. On the first
        /// call while the stored flag is true, it first rewrites the grids of boutiques 1, 5 and 6
        /// and then clears the flag.
        /// </summary>
        private IList<OmgWallpaper> GetOmgWallpaperListByBoutique(int boutiqueId) {
            var userBoutique = this.UserDataService.GetUserBoutiqueByBoutiqueId(boutiqueId);
            List<OmgWallpaper> omgWallpapers = new List<OmgWallpaper>();
            try {
                // Runs the migration only while element 0 of the flag list is true. That element
                // defaults to true when no preference exists yet.
                if (IsFirstTimeOpenUpdatedBoutique != null && IsFirstTimeOpenUpdatedBoutique.Count > 0 && IsFirstTimeOpenUpdatedBoutique.ElementAt(0)) {
                    foreach (var arr in UserDataService.UserBoutiqueList) {
                        if (arr.BoutiqueId == 1) {
                            List<int> wallpaperIdArr = new List<int>();
                            ArrayList a = MiniJSON.jsonDecode(arr.WallpaperIdGrid) as ArrayList;
                            foreach (var item in a) {
                                // Decoded numbers are converted through double and then truncated
                                // to int.
                                var wallPaperId = (int)Convert.ToDouble(item);
                                wallpaperIdArr.Add(wallPaperId);
                            }
                            // Removes the entry at index 11 when the grid has more than 12 entries
                            // and an even count. A 14-entry grid becomes 13 entries, and the row
                            // is saved back.
                            if (wallpaperIdArr.Count > 12 && wallpaperIdArr.Count % 2 == 0) {
                                wallpaperIdArr.RemoveAt(11);
                                ArrayList arrayListNew = new ArrayList(wallpaperIdArr);
                                var jsonString = MiniJSON.jsonEncode(arrayListNew);
                                arr.WallpaperIdGrid = jsonString;
                                EvdaFen.Data.IDataAccessObjectExtensionMethods.Save(arr);
                            }
                        }
                        if (arr.BoutiqueId == 5) {
                            List<int> wallpaperIdArr = new List<int>();
                            ArrayList a = MiniJSON.jsonDecode(arr.WallpaperIdGrid) as ArrayList;
                            foreach (var item in a) {
                                var wallPaperId = (int)Convert.ToDouble(item);
                                wallpaperIdArr.Add(wallPaperId);
                            }
                            // Boutique 5 uses the opposite parity: more than 56 entries and an odd
                            // count, for example 57, drops the entry at index 55, leaving 56.
                            if (wallpaperIdArr.Count > 56 && wallpaperIdArr.Count % 2 == 1) {
                                wallpaperIdArr.RemoveAt(55);
                                ArrayList arrayListNew = new ArrayList(wallpaperIdArr);
                                var jsonString = MiniJSON.jsonEncode(arrayListNew);
                                arr.WallpaperIdGrid = jsonString;
                                EvdaFen.Data.IDataAccessObjectExtensionMethods.Save(arr);
                            }
                        }
                        if (arr.BoutiqueId == 6) {
                            List<int> wallpaperIdArr = new List<int>();
                            ArrayList a = MiniJSON.jsonDecode(arr.WallpaperIdGrid) as ArrayList;
                            foreach (var item in a) {
                                var wallPaperId = (int)Convert.ToDouble(item);
                                wallpaperIdArr.Add(wallPaperId);
                            }
                            if (wallpaperIdArr.Count > 12 && wallpaperIdArr.Count % 2 == 0) {
                                wallpaperIdArr.RemoveAt(11);
                                ArrayList arrayListNew = new ArrayList(wallpaperIdArr);
                                var jsonString = MiniJSON.jsonEncode(arrayListNew);
                                arr.WallpaperIdGrid = jsonString;
                                EvdaFen.Data.IDataAccessObjectExtensionMethods.Save(arr);
                            }
                        }
                    }
                    // The flag becomes a single false value and is persisted, so later calls skip
                    // the migration.
                    IsFirstTimeOpenUpdatedBoutique.Clear();
                    IsFirstTimeOpenUpdatedBoutique.Add(false);
                    SaveIsFirstTimeOpenUpdatedBoutique();
                }
                ArrayList wallpaperIds = MiniJSON.jsonDecode(userBoutique.WallpaperIdGrid) as ArrayList;
                foreach (var item in wallpaperIds) {
                    var wallpaperId = (int)Convert.ToDouble(item);
                    omgWallpapers.Add(GetOmgWallpaper(wallpaperId));
                }
            } catch (Exception ex) {
                Debug.LogException(ex);
            }
            return omgWallpapers;
        }

        public List<bool> IsFirstTimeOpenUpdatedBoutique {
            get {
                // Loaded from the "is_first_time_open_updated_boutique" preference on first access
                // and cached. With no stored value, the list is [true].
                if (_IsFirstTimeOpenUpdatedBoutique == null) {
                    _IsFirstTimeOpenUpdatedBoutique = new List<bool>();
                    var arralist = Preferences.Instance.GetArrayList("is_first_time_open_updated_boutique", null);
                    if (arralist != null) {
                        foreach (var item in arralist) {
                            _IsFirstTimeOpenUpdatedBoutique.Add(Convert.ToBoolean(item));
                        }
                    } else {
                        _IsFirstTimeOpenUpdatedBoutique.Add(true);
                    }
                }
                return _IsFirstTimeOpenUpdatedBoutique;
            }
        }

        public void SaveIsFirstTimeOpenUpdatedBoutique() {
            // Writes the whole cached list and saves preferences at once, so the flag survives a
            // restart.
            ArrayList a = new ArrayList(IsFirstTimeOpenUpdatedBoutique);
            Preferences.Instance.SetArrayList("is_first_time_open_updated_boutique", a);
            Preferences.Instance.Save();
        }

        public void StartChangeWallpaper(int wallpaperId, Action<bool> changeWallpaperComplete, Action onCancelCallback) {
            // The controller gets ChangeWallpaper as its apply callback. The caller's completion
            // callback is stored here and invoked later from ApplyWallpaper, so the stored field
            // holds whichever callback was set most recently.
            _wallpaperController.StartChangeWallpaper(GetOmgWallpaper(wallpaperId), ChangeWallpaper, onCancelCallback);
            _changeWallpaperComplete = changeWallpaperComplete;
            _onCancelCallback = onCancelCallback;
        }

        private bool ChangeWallpaper(ChangeWallpaperParams changeWallpaperParams) {
            // Each tuple is a wallpaper and a quantity. Processing stops at the first failed
            // apply, and the layout is not saved in that case.
            foreach (var wallpaper in changeWallpaperParams.WallpapersToApply) {
                var result = ApplyWallpaper(wallpaper.Item1.Wallpaper.WallpaperId, wallpaper.Item2);
                if (!result) {
                    return false;
                }
            }
            // Saves with the default boutique id, so the layout goes to _currentBoutiqueId.
            SaveWallpaperConfiguration(changeWallpaperParams.CurrentWallpapers);
            GameController.Instance.ContestRequirementService.OnWallChanged();
            return true;
        }

        /// <summary>
        /// The completion callback runs once per applied entry, so it can fire several times for
        /// one change, or not at all when WallpapersToApply is empty.
        /// </summary>
        private bool ApplyWallpaper(int wallpaperId, int quantity) {
            var result = false;
            var applyQty = quantity;
            var wallpaper = this.UserDataService.GetWallpaper(wallpaperId);
            // result is set to true before the check, so the painted stat always grows by the
            // quantity and the callback always receives true.
            result = true;
            if (result) {
                _userDataService.UserStatLogger.WallpaperPainted += applyQty;
            }
            _changeWallpaperComplete(result);
            // Logs one "Decorate_Wallpaper" analytics event per applied entry, tagged with the
            // user's level.
            OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Decorate_Wallpaper", this.UserDataService.UserData.UserLevel);
            return result;
        }

        private void SaveWallpaperConfiguration(IList<OmgWallpaper> wallpapers, int boutiqueId = 0) {
            // A boutiqueId of 0 means the boutique set by Init.
            var forBoutiqueId = (boutiqueId == 0) ? _currentBoutiqueId : boutiqueId;
            var userBoutique = this.UserDataService.GetUserBoutiqueByBoutiqueId(forBoutiqueId);
            // Stores only ids, in slot order. The grid at slot i is the id of wallpapers[i],
            // matching the order GetOmgWallpaperListByBoutique reads back.
            List<int> posIdList = wallpapers.Select((OmgWallpaper x) => { return x.Wallpaper.WallpaperId; }).ToList();
            ArrayList arrayList = new ArrayList(posIdList);
            var jsonString = MiniJSON.jsonEncode(arrayList);
            userBoutique.WallpaperIdGrid = jsonString;
            userBoutique.Save();
        }

        public void Cancel() {
            // The caller's cancel callback runs first, and then the controller is told to cancel
            // and stop the change.
            if (_onCancelCallback != null) {
                _onCancelCallback();
            }
            _wallpaperController.Cancel();
            _wallpaperController.StopChangeWallpaper();
        }

        public int GetWallPaperCount(int wallpaperId) {
            return _wallpaperController.GetWallpaperCount(wallpaperId);
        }

        /// <summary>
        /// A boutiqueId of 0 falls back to GameController's current boutique. A wallpaperId of 0
        /// counts slots not holding the boutique's default wallpaper; otherwise it counts slots
        /// holding that id. For the grid [7, 3, 3, 9] with default 3, id 0 gives 2 and id 3 gives
        /// 2.
        /// </summary>
        public int GetWallPaperCount(int boutiqueId, int wallpaperId, int manufacturer = 0) {
            var id = boutiqueId;
            if (id == 0) {
                id = GameController.Instance.CurrentBoutiqueId;
            }
            var userBoutique = this.UserDataService.GetUserBoutiqueByBoutiqueId(id);

            if (userBoutique == null) {
                return 0;
            } else {
                var bountiqueData = GetOmgWallpaperListByBoutique(id);
                if (wallpaperId == 0) {
                    var boutique = this.UserDataService.GetBoutique(id);
                    if (boutique == null) {
                        return 0;
                    }
                    return bountiqueData.Count(x => x.Wallpaper.WallpaperId != boutique.DefaultWallpaperId);
                } else {
                    return bountiqueData.Count(x => x.Wallpaper.WallpaperId == wallpaperId);
                }
            }
        }
        /// <summary>
        /// A tag of "0" counts non-default slots, like GetWallPaperCount. Otherwise each slot's
        /// wallpaper is tested against the tag expression and the brand, and matching slots are
        /// counted.
        /// </summary>
        public int GetWallPaperCountByTagAndBrand(int boutiqueId, string tag, int brandId, int manufacturer = 0) {
            var id = boutiqueId;
            if (id == 0) {
                id = GameController.Instance.CurrentBoutiqueId;
            }
            var userBoutique = this.UserDataService.GetUserBoutiqueByBoutiqueId(id);
            

            if (userBoutique == null) {
                return 0;
            } else {
                var bountiqueData = GetOmgWallpaperListByBoutique(id);
                if (tag == "0") {
                    var boutique = this.UserDataService.GetBoutique(id);
                    if (boutique == null) {
                        return 0;
                    }
                    return bountiqueData.Count(x => x.Wallpaper.WallpaperId != boutique.DefaultWallpaperId);
                } else {
                    int green = 0;
                    // 'a' separates groups and 'o' separates tokens inside a group. A slot passes
                    // a group when any token matches, and it must pass every group. So "3co5f"
                    // needs color 3 or feature 5, while "3ca5f" needs color 3 and feature 5.
                    string[] orTags = tag.Split(new char[] { 'a' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var item in bountiqueData) {                        
                        bool isTag = true;                        
                        for (int i = 0; i < orTags.Length; i++) {                            
                            string[] andTags = orTags[i].Split(new char[] { 'o' }, StringSplitOptions.RemoveEmptyEntries);                            
                            // Once a group fails, isTag stays false and all later groups are
                            // skipped.
                            if (isTag) {
                                foreach (var tagToken in andTags) {
                                    isTag = false;
                                    if (tagToken.Contains("c")) {
                                        // The id is the first piece left after splitting on the
                                        // letter, so "12c" and "c12" both give 12. A non-numeric
                                        // piece makes int.Parse throw, and this method does not
                                        // catch it.
                                        var tagId = int.Parse(tagToken.Split(new char[] { 'c' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (tagId == item.Wallpaper.ColorTagId1 || tagId == item.Wallpaper.ColorTagId2 || tagId == item.Wallpaper.ColorTagId3) {
                                            isTag = true;
                                            break;
                                        }
                                    } else if (tagToken.Contains("f")) {

                                        var tagId = int.Parse(tagToken.Split(new char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (tagId == item.Wallpaper.FeatureTagId1 || tagId == item.Wallpaper.FeatureTagId2 || tagId == item.Wallpaper.FeatureTagId3 || tagId == item.Wallpaper.FeatureTagId4 || tagId == item.Wallpaper.FeatureTagId5 || tagId == item.Wallpaper.FeatureTagId6) {
                                            isTag = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // A brandId of 0 accepts any brand. Otherwise the wallpaper's BrandId must
                        // equal it, and in both cases the tag test must have passed.
                        if (isTag  && item.Wallpaper.BrandId == brandId || (isTag && brandId == 0)) {
                            green++;
                        }
                    }
                    return green;
                }
            }
        }

        public void UnloadAllWallpapers() {
            _wallpaperController.UnloadAllWallpapers();
        }

        public bool IsBuy(OmgWallpaper omgWallpaper, int changeQuantity) {
            return false;
        }

        public void ResetWallpaperQtyDisplay(OmgWallpaper omgWallpaper) {
            if(omgWallpaper != null) {
                omgWallpaper.ResetBuyQuantity();
            }
        }

        public void UpdateDisplayCost(OmgWallpaper omgWallpaper, int count) {
            if (omgWallpaper != null) {
                // Clamps the quantity to at least 1, so a count of 0 or a negative count displays
                // the cost of one.
                omgWallpaper.ChangeBuyQuantity(Mathf.Max(1,count));
            }            
        }

        public StatisticsService StatisticsService {
            get {
                // Resolved from the Mvx container on first access and cached for later calls.
                return _statisticsService ?? (_statisticsService = Mvx.Resolve<StatisticsService>());
            }
        }
        /// <summary>
        /// Counts how many walls use each wallpaper, skipping the current boutique's default. The
        /// used list [A, A, B, default] gives {A: 2, B: 1}. Keys are the Wallpaper objects, treated
        /// as asset tags.
        /// </summary>
        public Dictionary<IAssetTag, int> GetWallpaperDict() {
            var currentBoutique = _userDataService.GetBoutique(_currentBoutiqueId);
            Dictionary<IAssetTag, int> wallpaperDict = new Dictionary<IAssetTag, int>() {
            };
            var usedWallpapers = _wallpaperController.GetAllUsedWallpapers();
            foreach (var item in usedWallpapers) {
                if (item.Wallpaper.WallpaperId == currentBoutique.DefaultWallpaperId) {
                    continue;
                }
                if (!wallpaperDict.ContainsKey(item.Wallpaper)) {
                    wallpaperDict.Add(item.Wallpaper, 0);
                }
                wallpaperDict[item.Wallpaper] = wallpaperDict[item.Wallpaper] + 1;
            }
            return wallpaperDict;
        }

        public void OnUpgrade() {

        }
    }
}

/// <summary>
/// Carries the controller's result for one change. Each tuple in the first two lists is a wallpaper
/// and a quantity. ChangeWallpaper applies WallpapersToApply and saves CurrentWallpapers as the new
/// slot order.
/// </summary>
public class ChangeWallpaperParams {
    public ChangeWallpaperParams(IList<Tuple<OmgWallpaper, int>> wallpapersToApply, IList<Tuple<OmgWallpaper, int>> wallpapersToReturn, IList<OmgWallpaper> currentWallpapers) {
        WallpapersToApply = wallpapersToApply;
        WallpapersToReturn = wallpapersToReturn;
        CurrentWallpapers = currentWallpapers;
    }
    public IList<Tuple<OmgWallpaper, int>> WallpapersToApply {
        get;
        private set;
    }
    public IList<Tuple<OmgWallpaper, int>> WallpapersToReturn {
        get;
        private set;
    }
    public IList<OmgWallpaper> CurrentWallpapers {
        get;
        private set;
    }
}
