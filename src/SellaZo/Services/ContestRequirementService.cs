/*
 * Tracks one active contest, loads its requirements and their tag conditions from the database,
 * and decides whether the player's current game state satisfies each of them. SetActiveContest
 * saves boutique contests in Preferences, rebuilds the requirement collections, evaluates every
 * loaded requirement once and publishes a ContestRequirementUpdateMessage. The On...Changed
 * handlers later re-evaluate only the requirement types a given change can affect, then publish
 * again. Each evaluator gathers assets (worn items, stocked products, owned furniture, wallpaper
 * and floor-tile quantities), counts those that pass the requirement's category, reuse and tag
 * filters, and compares the count with the requirement's Quantity. Results are written back onto
 * the shared ContestRequirement objects, which CanSubmit reads.
 */
using SellaZo.Models.DB;
using System;
using System.Collections.Generic;
using UnityEngine;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using System.Linq;
using EvdaFen.IO;

namespace SellaZo.Services
{
    public class ContestRequirementService : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Source of characters, worn items, products, items, props, contests and the database
        /// connection used to load requirements.
        /// </summary>
        UserDataService _userDataService;
        /// <summary>
        /// Provides the furniture, wallpaper and floor-tile services and the current boutique id
        /// used by the evaluators.
        /// </summary>
        GameController _gameController;
        /// <summary>
        /// Zero means no contest is active. SetActiveContest and _initContestRequirement set it,
        /// and RemoveActiveContest resets it.
        /// </summary>
        public int ActiveContestID
        {
            get
            {
                return _activeContestId;
            }
        }
        public ContestRequirementService(UserDataService userDataService, GameController gameController)
        {
            _userDataService = userDataService;
            _gameController = gameController;

        }

        /// <summary>
        /// Flat list of every requirement of the active contest. It holds the same objects as the
        /// per-type lists, so results written through either are visible in both; CanSubmit reads
        /// this list.
        /// </summary>
        public List<ContestRequirement> CurrentContestRequirements { get; protected set; }

        /// <summary>
        /// Preferences key under which a boutique contest's id is saved so
        /// ResumeActiveBoutiqueContest can restore it; writing 0 there forgets it.
        /// </summary>
        public const string ACTIVE_BOUTIQUE_CONTEST_ID = "contest_requirement_active_boutique_contest_id";

        /// <summary>
        /// Requirements of the active contest grouped by RequirementType, which is also the key
        /// _checkAllRequirements switches on to pick an evaluator.
        /// </summary>
        private Dictionary<string, List<ContestRequirement>> _activeContestRequirements;
        /// <summary>
        /// Never returns null: the dictionary is created on first use, and an unknown type gets a
        /// new empty list stored under it, so the change handlers can loop without checks. The
        /// added key stays until the next _initContestRequirement clears the dictionary.
        /// </summary>
        public List<ContestRequirement> GetActiveContestRequirements(string type)
        {
            if (_activeContestRequirements == null)
            {
                _activeContestRequirements = new Dictionary<string, List<ContestRequirement>>();
            }
            if (!_activeContestRequirements.ContainsKey(type))
            {
                _activeContestRequirements.Add(type, new List<ContestRequirement>());
            }
            return _activeContestRequirements[type];
        }
        /// <summary>
        /// Checks the clothes worn by the user character looked up with character id 1; each worn
        /// entry is mapped to its item through GetItem before being counted.
        /// </summary>
        public bool EvaluateFashionDressStaffRequirement(ContestRequirement requirement)
        {
            var userCharacter = _userDataService.GetUserCharacterByCharacterId(1);
            var wornItems = _userDataService.GetUserCharacterWornItemList(userCharacter).Select(x => _userDataService.GetItem(x.ItemId));
            return IsMeetRequirement(requirement, wornItems);
        }
        /// <summary>
        /// Each furniture slot with a product on sale and a positive on-sale quantity contributes
        /// one asset, however many units are on sale. A product with a positive ItemId resolves to
        /// an item; otherwise its PropsId resolves to props. The Select is deferred, so these
        /// lookups run only when IsMeetRequirement enumerates the sequence.
        /// </summary>
        public bool EvaluateBoutiqueStockItemRequirement(ContestRequirement requirement)
        {
            var sellingProducts = _gameController.FurnitureService.FurnitureViewList.Where(x => x.FurnitureNew.OnSaleProductId > 0 && x.FurnitureNew.OnSaleQuantity > 0 ).Select(x => {
                IAssetTag asset;
                if (_userDataService.GetProduct(x.FurnitureNew.OnSaleProductId).ItemId > 0)
                {
                    asset = _userDataService.GetItem(_userDataService.GetProduct(x.FurnitureNew.OnSaleProductId).ItemId);
                }
                else
                {
                    asset = _userDataService.GetProps(_userDataService.GetProduct(x.FurnitureNew.OnSaleProductId).PropsId);
                }
                return asset;
            });
            return IsMeetRequirement(requirement, sellingProducts);
        }
        public bool EvaluateBoutiqueDressStaff(ContestRequirement requirement)
        {
            // Staff in scope are characters assigned to the current boutique, plus those whose
            // character BoutiqueId is 0.
            var userCharacterList =  _userDataService.UserCharacterList.Where(x => _userDataService.GetCharacter(x.CharacterId).BoutiqueId == _gameController.CurrentBoutiqueId || _userDataService.GetCharacter(x.CharacterId).BoutiqueId == 0);

            int fullfillCount = 0;
            foreach (var userCharacter in userCharacterList)
            {
                // Each character is judged on its own worn items. Because IsMeetRequirement
                // overwrites req.FullfillCount on every call, that field ends up holding the last
                // character's count, while the number of qualifying characters goes to
                // DressupFullfillCount.
                if (IsMeetRequirement(requirement, _userDataService.GetUserCharacterWornItemList(userCharacter).Select(x => _userDataService.GetItem(x.ItemId))))
                {
                    fullfillCount++;
                }
            }
            requirement.DressupFullfillCount = fullfillCount;
            // Example: DressupQuantity 2 with three characters, two of them dressed to the
            // conditions, gives fullfillCount 2 and returns true. A DressupQuantity of 0 is met
            // even with no qualifying staff.
            return fullfillCount >= requirement.DressupQuantity;  
        }
        public bool EvaluateWallpaper(ContestRequirement requirement)
        {
            var dict = _gameController.WallpaperService.GetWallpaperDict();
            // Uses the quantity-dictionary overload, which applies only the tag conditions and
            // does not write req.FullfillCount.
            return IsMeetRequirement(requirement, dict);
        }
        public bool EvaluateWallpaperAndFloorTile(ContestRequirement requirement)
        {
            var wallpaperDict = _gameController.WallpaperService.GetWallpaperDict();
            var floorTileDict = _gameController.FloorTileService.GetFloorTileDict();
            // Counts from both dictionaries are added before the comparison, so wallpaper and
            // floor tiles together can reach Quantity; for example, 1 matching wallpaper and 2
            // matching tiles give 3.
            return IsMeetRequirementMultiSource(requirement, wallpaperDict, floorTileDict);
        }
        public bool EvaluateFloorTile(ContestRequirement requirement)
        {
            var dict = _gameController.FloorTileService.GetFloorTileDict();
            return IsMeetRequirement(requirement, dict);
        }
        /// <summary>
        /// Returns true when the furniture's boutique equals BoutiqueId or BoutiqueIdOr (each used
        /// only when positive), or when neither is set, which means no boutique restriction.
        /// </summary>
        private bool _checkFurnitureBoutique(ContestRequirement requirement, int userBoutiqueId)
        {
            if (requirement.BoutiqueId > 0 && userBoutiqueId == requirement.BoutiqueId)
            {
                return true;
            }
            if (requirement.BoutiqueIdOr > 0 && userBoutiqueId == requirement.BoutiqueIdOr)
            {
                return true;
            }
            if (requirement.BoutiqueId == 0 && requirement.BoutiqueIdOr == 0)
            {
                return true;
            }

            return false;
        }
        public bool EvaluateFurniture(ContestRequirement requirement)
        {
            // Only owned furniture placed in the current boutique counts, and it must also pass
            // the requirement's boutique filter, so a BoutiqueId naming another boutique lets
            // nothing qualify.
            var dict = _gameController.FurnitureService.FurnitureViewList.Where(x => x.FurnitureNew.IsOwnedFurniture && _checkFurnitureBoutique(requirement, x.UserFurniture.UserBoutiqueId) && x.UserFurniture.UserBoutiqueId == _gameController.CurrentBoutiqueId).Select(x => (IAssetTag)x.FurnitureNew);
            return IsMeetRequirement(requirement, dict);
        }
        public bool EvaluateBoutiqueMannequinWornItems(ContestRequirement requirement)
        {
            // Mannequins are user furniture in the current boutique whose FurnitureType is exactly
            // "mannequin". MannequinId 0 accepts every mannequin; any other value accepts only the
            // mannequin with that FurnitureId.
            var mannequinList = _gameController.UserDataService.UserFurnitureList.Where(x => x.UserBoutiqueId == _gameController.CurrentBoutiqueId && x.Furniture.FurnitureType == "mannequin" && (requirement.MannequinId == 0 || requirement.MannequinId == x.Furniture.FurnitureId));

            // As with staff dress-up, the count is the number of mannequins whose own worn items
            // meet the requirement, compared with DressupQuantity.
            int fullfillCount = 0;
            foreach(var mannequin in mannequinList)
            {
                if(IsMeetRequirement(requirement, _userDataService.GetUserMannequinWornItemList(mannequin.UserFurnitureId).Select(x => _userDataService.GetItem(x.ItemId))))
                {
                    fullfillCount++;
                }
            }
            requirement.DressupFullfillCount = fullfillCount;
            return fullfillCount >= requirement.DressupQuantity;

        }
        /// <summary>
        /// Counts stocked furniture whose product's item passes every filter of _isAllConditionMet,
        /// including the category and reuse checks. It does no de-duplication and does not write
        /// FullfillCount; the Quantity rule is the same as in IsMeetRequirement.
        /// </summary>
        public bool AltCheckBoutiqueStockRequirement(ContestRequirement req)
        {
            int count = _gameController.FurnitureService.FurnitureViewList.Count(x => x.FurnitureNew.OnSaleProductId > 0 && x.FurnitureNew.OnSaleQuantity > 0 && _isAllConditionMet(req, _userDataService.GetItem(_userDataService.GetProduct(x.FurnitureNew.OnSaleProductId).ItemId)));
            if (req.Quantity > 0 && count >= req.Quantity)
            {
                return true;
            }
            else if (req.Quantity == -1 && count == 0)
            {
                return true;
            }
            return false;
        }
    


        /// <summary>
        /// Applies only the tag conditions to the dictionary keys; the meta-category and reuse
        /// filters of _isAllConditionMet are not used on this path, and req.FullfillCount is not
        /// written.
        /// </summary>
        public bool IsMeetRequirement(ContestRequirement req, Dictionary<IAssetTag, int> assetQuantityDict)
        {
            int count = 0;
            count = _checkAssetTagFullfillCount(req, assetQuantityDict);
           
            // A Quantity above zero is a minimum: Quantity 2 is met with count 3 but not with
            // count 1. Quantity -1 is a ban and is met only when count is 0. Any other value,
            // including 0, returns false.
            if (req.Quantity > 0 && count >= req.Quantity)
            {
                return true;
            }
            else if (req.Quantity == -1 && count == 0)
            {
                return true;
            }

            return false;

        }
        public bool IsMeetRequirementMultiSource(ContestRequirement req, Dictionary<IAssetTag, int> assetQuantityDict1, Dictionary<IAssetTag, int> assetQuantityDict2)
        {
            int count = 0;
            count += _checkAssetTagFullfillCount(req, assetQuantityDict1);
            count += _checkAssetTagFullfillCount(req, assetQuantityDict2);
            // Unlike the single-dictionary overload, this one records the combined count on the
            // requirement.
            req.FullfillCount = count;

            if (req.Quantity > 0 && count >= req.Quantity)
            {
                return true;
            }
            else if (req.Quantity == -1 && count == 0)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Main counter for list-shaped sources. It writes req.FullfillCount so the count can be
        /// shown as progress.
        /// </summary>
        public bool IsMeetRequirement(ContestRequirement req, IEnumerable<IAssetTag> assetList)
        {
            int count = 0;
            Dictionary<int, IAssetTag> distinctAssetDict = new Dictionary<int, IAssetTag>();
            // With NeedUnique, assets that share a SpecificId count once, keeping the first one
            // seen; worn items with SpecificId 7, 7 and 9, all matching, give 2 instead of 3. The
            // list is fully enumerated here, which runs any deferred lookups.
            if (req.NeedUnique)
            {
                foreach (var asset in assetList)
                {
                    if (!distinctAssetDict.ContainsKey(asset.SpecificId))
                    {
                        distinctAssetDict.Add(asset.SpecificId, asset);
                    }
                }

                count = distinctAssetDict.Count(x => _isAllConditionMet(req, x.Value));

            }
            else
            {
                count = assetList.Count(x => _isAllConditionMet(req, x));
            }
            req.FullfillCount = count;

            if (req.Quantity > 0 && count >= req.Quantity)
            {
                return true;
            }
            else if (req.Quantity == -1 && count == 0)
            {
                return true;
            }
                return false;
         
        }
        /// <summary>
        /// An asset must pass the category filter, the reuse filter and every tag condition. A
        /// requirement with no conditions and no category accepts any asset that the reuse filter
        /// lets through.
        /// </summary>
        private bool _isAllConditionMet(ContestRequirement req, IAssetTag asset)
        {
            var result = true;
            // MetaCategoryId and MetaCategoryIdOr form an either-or filter. With only one set, the
            // asset must match it; with both set, it must match one of them; with neither set, any
            // category passes.
            if (req.MetaCategoryId > 0 && asset.MetaCategoryId != req.MetaCategoryId && req.MetaCategoryIdOr == 0)
            {
                return false;
            }
            if (req.MetaCategoryIdOr > 0 && asset.MetaCategoryId != req.MetaCategoryIdOr && req.MetaCategoryId == 0)
            {
                return false;
            }
            if (req.MetaCategoryId > 0 && asset.MetaCategoryId != req.MetaCategoryId && req.MetaCategoryIdOr > 0 && asset.MetaCategoryId != req.MetaCategoryIdOr)
            {
                return false;
            }

            // When reuse is not allowed, an item already marked as used is rejected unless its
            // last submission was to this same contest, so resubmitting to the same contest still
            // counts it.
            if(!req.AllowReuse && asset.IsUsedItem && asset.LastSubmitedContestId != req.ContestId)
            {
                return false;
            }
            // Conditions are combined with AND: one failing condition makes the result false, and
            // the loop runs on without stopping early.
            foreach (var condition in req.Conditions)
            {
                if (!_checkAssetTag(asset, condition))
                {
                    result = false;
                }
            }


            return result;
        }
       
        /// <summary>
        /// Counts over a quantity dictionary using only the tag conditions. With NeedUnique, each
        /// matching asset counts once if its quantity is positive; otherwise quantities are summed.
        /// Example: two matching wallpapers with quantities 3 and 0 give 1 with NeedUnique, or 3
        /// without it.
        /// </summary>
        private int _checkAssetTagFullfillCount(ContestRequirement req, Dictionary<IAssetTag, int> quantityDict)
        {
            int count = 0;
            foreach (var asset in quantityDict.Keys)
            {
                var result = true;
                foreach (var condition in req.Conditions)
                {
                    if (!_checkAssetTag(asset, condition))
                    {
                        result = false;
                    }
                }
                if (result)
                {
                    if (req.NeedUnique)
                    {
                        if (quantityDict[asset] > 0)
                        {
                            count++;
                        }
                    }
                    else
                    {
                        count += quantityDict[asset];
                    }
                    
                }
            }
            return count;
        }
        /// <summary>
        /// Tests one condition against one asset. Each label compares IntValue, then IntValueOr,
        /// with a field of the asset; a value of 0 or less in either is ignored, so a condition
        /// with both unset never matches. A null asset fails every condition.
        /// </summary>
        private bool _checkAssetTag(IAssetTag asset, ContestRequirementContent condition)
        {
            bool result = false;
            if(asset == null)            {
                return result;
            }
            // Labels are matched case-sensitively, including the lowercase "feature". An unknown
            // label returns false, and since conditions are ANDed, no asset can then satisfy the
            // requirement.
            switch (condition.Label)
            {
                case "Brand":
                    if (condition.IntValue > 0 && condition.IntValue == asset.BrandId)
                    {
                        result = true;
                    }
                    else if (condition.IntValueOr > 0 && condition.IntValueOr == asset.BrandId)
                    {
                        result = true;
                    }
                    break;
                case "Collection":
                    if (condition.IntValue > 0 && condition.IntValue == asset.CollectionId)
                    {
                        result = true;
                    }
                    else if (condition.IntValueOr > 0 && condition.IntValueOr == asset.CollectionId)
                    {
                        result = true;
                    }
                    break;
                case "Deal":
                    if (condition.IntValue > 0 && condition.IntValue == asset.DealId)
                    {
                        result = true;
                    }
                    else if (condition.IntValueOr > 0 && condition.IntValueOr == asset.DealId)
                    {
                        result = true;
                    }
                    break;
                case "SpecificItem":
                    if (condition.IntValue > 0 && condition.IntValue == asset.SpecificId)
                    {
                        result = true;
                    }
                    else if (condition.IntValueOr > 0 && condition.IntValueOr == asset.SpecificId)
                    {
                        result = true;
                    }
                    break;
                case "Furniture":
                    // Besides the id match, Furniture requires MetaCategoryId 3; FloorTile and
                    // Wallpaper below require TypeId 9 and 10 respectively.
                    if (condition.IntValue > 0 && condition.IntValue == asset.SpecificId && asset.MetaCategoryId == 3)
                    {
                        result = true;
                    }
                    else if (condition.IntValueOr > 0 && condition.IntValueOr == asset.SpecificId && asset.MetaCategoryId == 3)
                    {
                        result = true;
                    }
                    break;
                case "FloorTile":
                    if (condition.IntValue > 0 && condition.IntValue == asset.SpecificId && asset.TypeId == 9)
                    {
                        result = true;
                    }
                    else if (condition.IntValueOr > 0 && condition.IntValueOr == asset.SpecificId && asset.TypeId == 9)
                    {
                        result = true;
                    }
                    break;
                case "Wallpaper":
                    if (condition.IntValue > 0 && condition.IntValue == asset.SpecificId && asset.TypeId == 10)
                    {
                        result = true;
                    }
                    else if (condition.IntValueOr > 0 && condition.IntValueOr == asset.SpecificId && asset.TypeId == 10)
                    {
                        result = true;
                    }
                    break;
                case "Type":
                    // A type condition also matches an asset whose parent type equals the value,
                    // provided the asset has a positive ParentTypeId.
                    if (condition.IntValue > 0 && (condition.IntValue == asset.TypeId || (asset.ParentTypeId > 0 && condition.IntValue == asset.ParentTypeId)))
                    {
                        result = true;
                    }
                    else if (condition.IntValueOr > 0 && (condition.IntValueOr == asset.TypeId || (asset.ParentTypeId > 0 && condition.IntValueOr == asset.ParentTypeId)))
                    {
                        result = true;
                    }
                    break;
                case "Color":
                    // Matches when the value equals any of the asset's three color tags.
                    if (condition.IntValue > 0 && (condition.IntValue == asset.ColorTagId1 || condition.IntValue == asset.ColorTagId2 || condition.IntValue == asset.ColorTagId3))
                    {
                        result = true;
                    }
                    else if (condition.IntValueOr > 0 && (condition.IntValueOr == asset.ColorTagId1 || condition.IntValueOr == asset.ColorTagId2 || condition.IntValueOr == asset.ColorTagId3))
                    {
                        result = true;
                    }
                    break;
                case "feature":
                    // Matches when the value equals any of the asset's six feature tags.
                    if (condition.IntValue > 0 && (condition.IntValue == asset.FeatureTagId1 || condition.IntValue == asset.FeatureTagId2 || condition.IntValue == asset.FeatureTagId3 || condition.IntValue == asset.FeatureTagId4 || condition.IntValue == asset.FeatureTagId5 || condition.IntValue == asset.FeatureTagId6))
                    {
                        result = true;
                    }
                    else if (condition.IntValueOr > 0 && (condition.IntValueOr == asset.FeatureTagId1 || condition.IntValueOr == asset.FeatureTagId2 || condition.IntValueOr == asset.FeatureTagId3 || condition.IntValueOr == asset.FeatureTagId4 || condition.IntValueOr == asset.FeatureTagId5 || condition.IntValueOr == asset.FeatureTagId6))
                    {
                        result = true;
                    }
                    break;
                case "AwardItem":
                    // Returns the asset's award flag directly; IntValue and IntValueOr are
                    // ignored.
                    return asset.IsAwardItem;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Resolved from the Mvx IoC container on first access and cached in _mvxMessenger.
        /// </summary>
        protected IMvxMessenger MvxMessenger
        {
            get
            {
                if (_mvxMessenger == null)
                {
                    _mvxMessenger = Mvx.Resolve<IMvxMessenger>();
                }
                return _mvxMessenger;
            }
        }
        private IMvxMessenger _mvxMessenger;

        public bool HasActiveContest
        {
            get
            {
                return _activeContestId != 0;
            }
        }
        /// <summary>
        /// Reset to false each time requirements are reinitialized.
        /// </summary>
        public bool IsContestDummyTest { get; protected set; }
        /// <summary>
        /// Evaluates every loaded requirement and stores the result in IsMetRequirement. It reads
        /// _activeContestRequirements directly, so _initContestRequirement must run first, as it
        /// does in SetActiveContest.
        /// </summary>
        protected void _checkAllRequirements()
        {
            foreach (var reqType in _activeContestRequirements.Keys)
            {
                foreach (var req in _activeContestRequirements[reqType])
                {
                    // While the dress-up tab is open, only FashionDressStaff requirements are
                    // re-evaluated; the others keep their previous IsMetRequirement.
                    if (GameController.Instance.IsDressupTabOpen && req.RequirementType != "FashionDressStaff")
                    {
                        continue;
                    }
                    switch (reqType)
                    {
                        case "FashionDressStaff":
                            req.IsMetRequirement = EvaluateFashionDressStaffRequirement(req);
                            break;
                        case "BoutiqueDressStaff":
                            req.IsMetRequirement = EvaluateBoutiqueDressStaff(req);
                            break;
                        case "BoutiqueStockItem":
                            req.IsMetRequirement = EvaluateBoutiqueStockItemRequirement(req);
                            break;
                        case "BoutiqueMannequin":
                            req.IsMetRequirement = EvaluateBoutiqueMannequinWornItems(req);
                            break;
                        case "BoutiqueFurniture":

                            // BoutiqueFurniture requirements are routed by MetaCategoryId. Values
                            // 3 and 5 check owned furniture, and 4 checks wallpaper plus floor
                            // tiles. Any other value tries wallpaper and floor first, checks
                            // furniture only if that fails, and logs an error.
                            switch (req.MetaCategoryId)
                            {
                                case 3:
                                    req.IsMetRequirement = EvaluateFurniture(req);
                                    break;
                                case 4:
                                    req.IsMetRequirement = EvaluateWallpaperAndFloorTile(req);
                                    break;
                                case 5:
                                    req.IsMetRequirement = EvaluateFurniture(req);
                                    break;
                                default:
                                    req.IsMetRequirement = EvaluateWallpaperAndFloorTile(req) || EvaluateFurniture(req);
                                    Debug.LogError("Boutique Furniture Requirement but not Meta Category FOund");
                                    break;
                            }

                            break;
                        // Requirement types not listed here are not evaluated.
                        default: break;
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds both requirement collections for contestId. The dictionary is cleared in place,
        /// so lists handed out earlier by GetActiveContestRequirements are no longer reached by
        /// later evaluations.
        /// </summary>
        protected void _initContestRequirement(int contestId)
        {
            IsContestDummyTest = false;
            if (_activeContestRequirements == null)
            {
                _activeContestRequirements = new Dictionary<string, List<ContestRequirement>>();
            }
            else
            {
                _activeContestRequirements.Clear();
            }
            // A new list is assigned even when the contest is missing, so CanSubmit then sees no
            // requirements.
            CurrentContestRequirements = new List<ContestRequirement>();
            Contest contest = _userDataService.GetContest(contestId);
            // When the contest is not found, the error is logged, and _activeContestId and
            // _activeContest keep their old values while the collections stay empty.
            if (contest != null)
            {
                _activeContestId = contestId;
                _activeContest = _userDataService.GetContest(_activeContestId);
                var reqList = _userDataService.Connection.Table<ContestRequirement>().Where(x => x.ContestId == contestId).ToList();

                foreach (var dbReq in reqList)
                {
                    // Each requirement's conditions come from the ContestRequirementContent rows
                    // with its ContestRequirementId. A requirement with no rows gets an empty
                    // list, which every asset passes.
                    var reqContatntList = _userDataService.Connection.Table<ContestRequirementContent>().Where(x => x.ContestRequirementId == dbReq.ContestRequirementId).ToList();
                    dbReq.Conditions = new List<ContestRequirementContent>();
                    foreach (var dbReqContent in reqContatntList)
                    {
                        dbReq.Conditions.Add(dbReqContent);
                    }                 
                    if (!_activeContestRequirements.ContainsKey(dbReq.RequirementType))
                    {
                        _activeContestRequirements[dbReq.RequirementType] = new List<ContestRequirement>();
                    }

                    // The same object goes into both the per-type list and
                    // CurrentContestRequirements.
                    _activeContestRequirements[dbReq.RequirementType].Add(dbReq);
                    CurrentContestRequirements.Add(dbReq);

                }


            }
            else
            {
                Debug.LogError("Error setting active contest req, contest not found");
            }
        }

        /// <summary>
        /// Loads a contest's requirements with their conditions in the same way as
        /// _initContestRequirement, but returns them without touching the active contest state. An
        /// unknown contest gives an empty list.
        /// </summary>
        public List<ContestRequirement> findRequirementsByContestId(int contestId)
        {
            
            var reqList1 = new List<ContestRequirement>();

            Contest contest = _userDataService.GetContest(contestId);


            if (contest != null)
            {
                var reqList = _userDataService.Connection.Table<ContestRequirement>().Where(x => x.ContestId == contestId).ToList();


                foreach (var dbReq in reqList)
                {
                    var reqContatntList = _userDataService.Connection.Table<ContestRequirementContent>().Where(x => x.ContestRequirementId == dbReq.ContestRequirementId).ToList();
                    dbReq.Conditions = new List<ContestRequirementContent>();
                    foreach (var dbReqContent in reqContatntList)
                    {
                        dbReq.Conditions.Add(dbReqContent);
                    }
                    reqList1.Add(dbReq);
                }


            }
            return reqList1;

        }
        public void SetActiveContest(int contestId)
        {
            // An unknown contest id does nothing, and no message is published.
            var contest = _userDataService.GetContest(contestId);
            if (contest != null)
            {
                
                // Only boutique contests are saved to Preferences, so ResumeActiveBoutiqueContest
                // cannot restore a fashion contest.
                if (contest.IsBoutiqueContest)
                {
                    Preferences.Instance.SetInt(ACTIVE_BOUTIQUE_CONTEST_ID, contestId);
                    Preferences.Instance.Save();
                }
                
                // Initialization, full evaluation and then the message run in this order, so
                // listeners receive finished results.
                _activeContestId = contestId;
                _initContestRequirement(_activeContestId);
                _checkAllRequirements();
                MvxMessenger.Publish(new ContestRequirementUpdateMessage(this) { UpdateType = ContestRequirementUpdateMessage.UpdateTypeEnum.SetActiveContest, ContestId = contestId });
            }
        }
        /// <summary>
        /// Clears the flat list, so CanSubmit returns true afterwards. It leaves the per-type
        /// dictionary, _activeContest and the saved Preferences value untouched; the change
        /// handlers stop because HasActiveContest becomes false.
        /// </summary>
        public void RemoveActiveContest()
        {
            _activeContestId = 0;
            if(CurrentContestRequirements != null)
            {
                CurrentContestRequirements.Clear();
            }
            MvxMessenger.Publish(new ContestRequirementUpdateMessage(this) { UpdateType = ContestRequirementUpdateMessage.UpdateTypeEnum.RemoveActiveContest});
        }
        /// <summary>
        /// Re-evaluates the BoutiqueFurniture requirements that concern wallpaper and floor tiles:
        /// MetaCategoryId 0 or 4, or MetaCategoryIdOr 4. For MetaCategoryId 0, the stored result
        /// becomes the wallpaper-and-floor result alone. The message is published even when the
        /// list is empty.
        /// </summary>
        public void OnWallChanged()
        {
            if (HasActiveContest)
            {
                var reqList = GameController.Instance.ContestRequirementService.GetActiveContestRequirements("BoutiqueFurniture");
                for (int i = 0; i < reqList.Count; i++)
                {
                    if (reqList[i].MetaCategoryId == 0 || reqList[i].MetaCategoryId == 4 ||
                        reqList[i].MetaCategoryIdOr == 4)
                    {
                        var ismet = GameController.Instance.ContestRequirementService.EvaluateWallpaperAndFloorTile(reqList[i]);
                        reqList[i].IsMetRequirement = ismet;
                    }
                } 
                MvxMessenger.Publish(new ContestRequirementUpdateMessage(this) { UpdateType = ContestRequirementUpdateMessage.UpdateTypeEnum.OnWallChanged });
            }
        }
        /// <summary>
        /// Same selection and evaluation as OnWallChanged, because walls and floors are counted
        /// together; only the published UpdateType differs.
        /// </summary>
        public void OnFloorChanged()
        {
            if (HasActiveContest)
            {
                var reqList = GameController.Instance.ContestRequirementService.GetActiveContestRequirements("BoutiqueFurniture");
                for (int i = 0; i < reqList.Count; i++)
                {
                    if (reqList[i].MetaCategoryId == 0 || reqList[i].MetaCategoryId == 4 ||
                        reqList[i].MetaCategoryIdOr == 4)
                    {
                        var ismet = GameController.Instance.ContestRequirementService.EvaluateWallpaperAndFloorTile(reqList[i]);
                        reqList[i].IsMetRequirement = ismet;
                    }
                }
                MvxMessenger.Publish(new ContestRequirementUpdateMessage(this) { UpdateType = ContestRequirementUpdateMessage.UpdateTypeEnum.OnFloorChanged });
            }
        }
        /// <summary>
        /// Re-evaluates every BoutiqueStockItem requirement after a change to what is on sale.
        /// </summary>
        public void OnStockChanged()
        {
            if (HasActiveContest)
            {
                var reqList = GameController.Instance.ContestRequirementService.GetActiveContestRequirements("BoutiqueStockItem");
                for (int i = 0; i < reqList.Count; i++)
                {
                    var ismet = GameController.Instance.ContestRequirementService.EvaluateBoutiqueStockItemRequirement(reqList[i]);
                    reqList[i].IsMetRequirement = ismet;
                }
                MvxMessenger.Publish(new ContestRequirementUpdateMessage(this) { UpdateType = ContestRequirementUpdateMessage.UpdateTypeEnum.OnStockChanged });
            }
        }

        /// <summary>
        /// A staff dress-up change can affect both the fashion and the boutique staff requirement
        /// types, so both are re-evaluated before a single OnStaffChanged message.
        /// </summary>
        public void OnStaffDressupChanged()
        {
            if (HasActiveContest)
            {
                var reqList = GameController.Instance.ContestRequirementService.GetActiveContestRequirements("FashionDressStaff");
                for (int i = 0; i < reqList.Count; i++)
                {
                    var ismet = GameController.Instance.ContestRequirementService.EvaluateFashionDressStaffRequirement(reqList[i]);
                    reqList[i].IsMetRequirement = ismet;
                }
                var reqList2 = GameController.Instance.ContestRequirementService.GetActiveContestRequirements("BoutiqueDressStaff");
                for (int i = 0; i < reqList2.Count; i++)
                {
                    var ismet = GameController.Instance.ContestRequirementService.EvaluateBoutiqueDressStaff(reqList2[i]);
                    reqList2[i].IsMetRequirement = ismet;
                }
                MvxMessenger.Publish(new ContestRequirementUpdateMessage(this) { UpdateType = ContestRequirementUpdateMessage.UpdateTypeEnum.OnStaffChanged });
            }
        }
        /// <summary>
        /// Re-evaluates every BoutiqueMannequin requirement against the current mannequins.
        /// </summary>
        public void OnMannequinDressupChanged()
        {
            if (HasActiveContest)
            {
                var reqList = GameController.Instance.ContestRequirementService.GetActiveContestRequirements("BoutiqueMannequin");
                for (int i = 0; i < reqList.Count; i++)
                {
                    var ismet = GameController.Instance.ContestRequirementService.EvaluateBoutiqueMannequinWornItems(reqList[i]);
                    reqList[i].IsMetRequirement = ismet;
                }
                MvxMessenger.Publish(new ContestRequirementUpdateMessage(this) { UpdateType = ContestRequirementUpdateMessage.UpdateTypeEnum.OnMannequinChanged });
            }
        }
        public void OnFurnitureChanged()
        {
            if (HasActiveContest)
            {
                var reqList = GameController.Instance.ContestRequirementService.GetActiveContestRequirements("BoutiqueFurniture");
                for (int i = 0; i < reqList.Count; i++)
                {
                    // MetaCategoryId 3 or 5 checks furniture only, and requirements with no
                    // category at all may be met by furniture, floor tiles or wallpaper.
                    // Requirements with MetaCategoryId 4, or with only MetaCategoryIdOr set, are
                    // left as they were.
                    if (reqList[i].MetaCategoryId == 3 || reqList[i].MetaCategoryId == 5)
                    { 
                        var ismet = GameController.Instance.ContestRequirementService.EvaluateFurniture(reqList[i]);
                        reqList[i].IsMetRequirement = ismet;
                    }
                    else if (reqList[i].MetaCategoryId == 0 && reqList[i].MetaCategoryIdOr == 0 )
                    {
                        // The non-short-circuit | runs all three evaluations. Only
                        // EvaluateFurniture writes req.FullfillCount, since the floor-tile and
                        // wallpaper checks use the dictionary overload.
                        var ismet = GameController.Instance.ContestRequirementService.EvaluateFurniture(reqList[i]) | GameController.Instance.ContestRequirementService.EvaluateFloorTile(reqList[i]) | GameController.Instance.ContestRequirementService.EvaluateWallpaper(reqList[i]);
                        reqList[i].IsMetRequirement = ismet;
                    }
                }
               
                MvxMessenger.Publish(new ContestRequirementUpdateMessage(this) { UpdateType = ContestRequirementUpdateMessage.UpdateTypeEnum.OnFurnitureChanged });
            }
        }
        
        public bool IsMeetContestRequirement { get; set; }

        /// <summary>
        /// Submission is allowed when no requirements are loaded, including after
        /// RemoveActiveContest; otherwise every requirement's IsMetRequirement must be true.
        /// </summary>
        internal bool CanSubmit()
        {
            if(CurrentContestRequirements == null)
            {
                return true;
            }
            if(CurrentContestRequirements.Count == 0)
            {
                return true;
            }
            return CurrentContestRequirements.Count(x => !x.IsMetRequirement) == 0;
        }

        private int _activeContestId = 0;
        /// <summary>
        /// Loaded by _initContestRequirement and never reset in this class, so IsFashionContest and
        /// IsBoutiqueContest describe the last contest loaded.
        /// </summary>
        private Contest _activeContest = null;
        public bool IsFashionContest { get { return _activeContest != null && _activeContest.IsFashionContest; } }
        public bool IsBoutiqueContest { get { return _activeContest != null && _activeContest.IsBoutiqueContest; } }
        /// <summary>
        /// Restores a saved boutique contest only if it is still among the entries returned by
        /// GetEnterList(0) and has not been joined. In either other case, the saved id is reset to
        /// 0 so the check is not repeated. A saved value of 0 or less does nothing.
        /// </summary>
        public void ResumeActiveBoutiqueContest()
        {
            
            int savedContestId = Preferences.Instance.GetInt(ACTIVE_BOUTIQUE_CONTEST_ID);
            if (savedContestId > 0)
            {
                var boutiqContest = GameController.Instance.ContestService.GetEnterList(0).Count(x => x.ContestId == savedContestId);
                if(boutiqContest > 0)
                {
                    if(!GameController.Instance.ContestService.HasJoinContest(savedContestId))
                    {
                        SetActiveContest(savedContestId);
                    }
                    else
                    {
                        Preferences.Instance.SetInt(ACTIVE_BOUTIQUE_CONTEST_ID, 0);
                        Preferences.Instance.Save();
                        
                    }
                }
                else
                {
                    Preferences.Instance.SetInt(ACTIVE_BOUTIQUE_CONTEST_ID, 0);
                    Preferences.Instance.Save();
                }
                
            }
        }



        /// <summary>
        /// Leaving only clears the active contest; any boutique contest id saved in Preferences
        /// stays.
        /// </summary>
        public void OnLeaveFashionContest()
        {
            RemoveActiveContest();
            
        }
    }
}
