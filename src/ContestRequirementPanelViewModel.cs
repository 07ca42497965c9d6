/*
 * Builds and drives a panel that lists the active contest's requirements. Init stores the position
 * type and calls _setActiveContest, which loads the contest, copies its display fields, and
 * creates one element view model per current requirement, choosing an icon for each. Clicking an
 * element's go action runs OnRequirementGoClicked, which may store a _goParameter shortcut and
 * then closes the panel. Submit checks keys and the test flag before setting IsGoContest. Dispose
 * passes _goParameter to the requester's callback, finishes base disposal, and only then switches
 * to contest state when IsGoContest is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using DG.Tweening;
using EvdaFen.Threading;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;

public class ContestRequirementPanelViewModel : BaseViewModel
{
    public ContestRequirementPanelViewModel(UserDataService userDataService)
    {
        UserDataService = userDataService;
    }

    /// <summary>
    /// Navigation parameter object. Init copies Type into PositionType, and PositionType later
    /// decides whether submitting is allowed.
    /// </summary>
    public class Parameters
    {
        public Parameters()
        {
        }

        public ContestIndicatorPosition Type { get; set; }
    }

    #region Public Properties

    /// <summary>
    /// Only ContestIndicatorPosition.Boutique lets CanSubmit become true, so opening the panel from
    /// any other position makes it read-only.
    /// </summary>
    public ContestIndicatorPosition PositionType { get; set; }

    MvxSubscriptionToken _updateStatusToken;

    #endregion

    #region Internal control properties

    private string _texture;

    public string Texture
    {
        get { return _texture; }
        set
        {
            _texture = value;
            RaisePropertyChanged(() => Texture);
        }
    }

    private string _title;

    public string Title
    {
        get { return _title; }
        set
        {
            _title = value;
            RaisePropertyChanged(() => Title);
        }
    }

    /// <summary>
    /// Starts empty, and _setActiveContest also turns a null or empty contest value into
    /// string.Empty, so this setter only receives non-null text from the code shown here.
    /// </summary>
    private string _ImageKeywords = string.Empty;

    public string ImageKeywords
    {
        get { return _ImageKeywords; }
        set
        {
            _ImageKeywords = value;

            RaisePropertyChanged(() => ImageKeywords);
        }
    }

    private string _description;

    public string Description
    {
        get { return _description; }
        set
        {
            _description = value;
            RaisePropertyChanged(() => Description);
        }
    }

    /// <summary>
    /// Set once at the end of _setActiveContest. RefreshStatusMessage does not recompute it.
    /// </summary>
    private bool _canSubmit;

    public bool CanSubmit
    {
        get { return _canSubmit; }
        set
        {
            _canSubmit = value;
            RaisePropertyChanged(() => CanSubmit);
        }
    }

    private bool _isShowDetails;

    public bool IsShowDetails
    {
        get { return _isShowDetails; }
        set
        {
            _isShowDetails = value;
            RaisePropertyChanged(() => IsShowDetails);
        }
    }

    private string _remainTime;

    public string RemainTime
    {
        get { return _remainTime; }
        set
        {
            _remainTime = value;
            RaisePropertyChanged(() => RemainTime);
        }
    }

    private int _reqKeys;

    public int ReqKeys
    {
        get { return _reqKeys; }
        set
        {
            _reqKeys = value;
            RaisePropertyChanged(() => ReqKeys);
        }
    }

    /// <summary>
    /// Rebuilt by each _setActiveContest call, in the order of CurrentContestRequirements. It stays
    /// null until Init has run.
    /// </summary>
    public ObservableCollection<ContestRequirementElementViewModel> Collection { get; private set; }

    /// <summary>
    /// PositionType must be assigned before _setActiveContest, because the CanSubmit calculation at
    /// the end of that method reads it.
    /// </summary>
    public void Init(Parameters param)
    {
        PositionType = param.Type;

        _setActiveContest();
    }

    #endregion

    #region Navigation signals and commands

    /// <summary>
    /// Read in Dispose, which switches to contest state only after base disposal. Setting the flag
    /// here and closing defers that navigation until the panel is torn down.
    /// </summary>
    bool IsGoContest = false;

    void GoContest()
    {
        IsGoContest = true;

        DoClose();
    }

    /// <summary>
    /// Each read returns a new command. It logs an analytics event with the contest title, then
    /// opens the tip view with the contest's title and tip image and a Duration of 0.
    /// </summary>
    public ICommand ShowWebSearch
    {
        get
        {
            return new MvxCommand(() =>
            {
                OmgGoogleAnalyticsService.Instance.LogChallengeEvent("View_Requirement_webview", _contest.Title);
                var param = new ContestTipViewModel.Parameters();
                param.Title = _contest.Title;
                param.TipImagePath = _contest.TipImagePath;
                param.Duration = 0;
                ShowViewModel<ContestTipViewModel>(param);
            });
        }
    }

    ICommand _submitCommand;

    /// <summary>
    /// Created on first read and cached, so bindings always receive the same command instance.
    /// </summary>
    public ICommand SubmitCommand
    {
        get
        {
            if (_submitCommand == null)
            {
                _submitCommand = new MvxCommand(_submit);
            }

            return _submitCommand;
        }
    }

    /// <summary>
    /// Does nothing when no contest was loaded. The checks run in this order: key shortfall, then
    /// test contest, then entry. For example, UserKey 2 against ReqKey 3 shows the redirect alert,
    /// whose callback runs _goToContest, and IsGoContest stays false.
    /// </summary>
    void _submit()
    {
        if (_contest != null)
        {
            if (UserDataService.UserData.UserKey < _contest.ReqKey)
            {
                ShowAlert(AlertFactory.CreateContestKeyNotEnoughWithRedirectAlert(), () =>
                {
                    _goToContest();
                });
                return;
            }

            if(GameController.Instance.ContestRequirementService.IsContestDummyTest)
            {
                ShowAlert(AlertFactory.Create("Test Contest","Cannot submit contest tests", false, "Okay"));
                return;
            }

            GoContest();
        }
    }

    ICommand _goToContestCommand;

    public ICommand GoToContestCommand
    {
        get
        {
            if (_goToContestCommand == null)
            {
                _goToContestCommand = new MvxCommand(_goToContest);
            }

            return _goToContestCommand;
        }
    }

    /// <summary>
    /// Closes through CloseCommand, then enters contest state with false. The Dispose path after a
    /// successful submit passes true instead.
    /// </summary>
    void _goToContest()
    {
        CloseCommand.Execute(null);
        StateService.Instance.GoToContestState(Contest.ContestId, false);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Loads the contest named by ActiveContestID and builds the element list. Each requirement's
    /// icon is chosen in three stages, and a later stage overrides an earlier one. First comes the
    /// meta category, then the highest-priority condition label present, then the boutique
    /// requirement. A last fallback applies when nothing produced an icon.
    /// </summary>
    void _setActiveContest()
    {
        int activeContestId = GameController.Instance.ContestRequirementService.ActiveContestID;
        _contest = UserDataService.GetContest(activeContestId);

        if (_contest != null)
        {
            Title = _contest.Title;
            ImageKeywords = !string.IsNullOrEmpty(_contest.ImageKeywords)?_contest.ImageKeywords:string.Empty;
            Description = _contest.Detail;
            ReqKeys = _contest.ReqKey;
            Texture = _contest.MoodboardIconPath;

            // Converts the relative remaining entry time into an absolute game time. For example,
            // GameTime 500 with 120 seconds remaining gives 620. When the user data flags
            // cheating, 100000 is added to the current game time instead.
            _stopGameTime = UserDataService.GameTime + GameController.Instance.ContestService.GetContestEnterRemainingTimeSecs(_contest);
            if (UserDataService.UserData.IsCheating)
            {
                _stopGameTime = UserDataService.GameTime + 100000f;
            }
        }

        Collection = new ObservableCollection<ContestRequirementElementViewModel>();

        var requirements = GameController.Instance.ContestRequirementService.CurrentContestRequirements;
        foreach (var requirement in requirements)
        {
            // imageTypeId stays 0 when iconName comes from a looked-up asset path, and is set to 1
            // for the fixed icon names assigned below. isBrandName marks icons taken from a brand
            // or manufacturer.
            int imageTypeId = 0;
            string iconName = null;
            ColorTag colorTag = null;
            bool isBrandName = false;
            // MetaCategoryId wins over MetaCategoryIdOr when both are positive. The switch handles
            // only ids 1 through 6, and each case reads the category with the same id, so any
            // other id leaves iconName null.
            if (requirement.MetaCategoryId > 0 || requirement.MetaCategoryIdOr > 0)
            {
                var metaId = 0;
                if (requirement.MetaCategoryId > 0) metaId = requirement.MetaCategoryId;
                else metaId = requirement.MetaCategoryIdOr;
                switch (metaId)
                {
                    case 6:
                        iconName = UserDataService.GetMetaCategory(6).ImagePath;
                        break;
                    case 2:
                        iconName = UserDataService.GetMetaCategory(2).ImagePath;
                        break;
                    case 5:
                        iconName = UserDataService.GetMetaCategory(5).ImagePath;
                        break;
                    case 1:
                        iconName = UserDataService.GetMetaCategory(1).ImagePath;
                        break;
                    case 3:
                        iconName = UserDataService.GetMetaCategory(3).ImagePath;
                        break;
                    case 4:
                        iconName = UserDataService.GetMetaCategory(4).ImagePath;
                        break;
                }
            }

            // Any requirement type other than "BoutiqueFurniture" uses the dress-up label order,
            // including the stock and boutique staff types. Label matching is exact and
            // case-sensitive, so the lowercase "feature" must match the data as written.
            if (requirement.RequirementType != "BoutiqueFurniture")
            {
                foreach (var label in DressupRequirementGoPriority)
                {
                    // Only the first condition carrying the label is used.
                    var requirementContent = requirement.Conditions.Where(x => x.Label == label).FirstOrDefault();
                    if (requirementContent != null)
                    {
                        // IntValue is used when it is positive, otherwise IntValueOr. For example,
                        // IntValue 0 with IntValueOr 7 looks up id 7.
                        var id = requirementContent.IntValue > 0 ? requirementContent.IntValue : requirementContent.IntValueOr;
                        // A lookup that returns null leaves iconName unchanged, so a meta-category
                        // icon chosen above can survive.
                        switch (label)
                        {
                            case "SpecificItem":
                                var item = UserDataService.GetItem(id);
                                if (item != null)
                                {
                                    iconName = item.Thumbnail;
                                }
                                break;
                            case "AwardItem":
                                imageTypeId = 1;
                                iconName = "show";
                                break;
                            case "Brand":
                                var brand = UserDataService.GetBrand(id);
                                if (brand != null)
                                {
                                    imageTypeId = 0;
                                    iconName = brand.BrandImagePath;
                                    isBrandName = true;
                                }
                                break;
                            case "Collection":
                                var mysterySet = GameController.Instance.MysteryService.GetMysterySetById(id);
                                if (mysterySet != null)
                                {
                                    iconName = mysterySet.FullIconPath;
                                    imageTypeId = 0;
                                }
                                break;
                            case "Deal":
                                var deal = UserDataService.GetSpecialDeal(id);
                                if (deal != null)
                                {
                                    iconName = deal.GetThumbnail();
                                    imageTypeId = 0;
                                }
                                break;
                            case "Type":
                                var category = UserDataService.GetCategory(id);
                                if (category != null)
                                {
                                    imageTypeId = 0;
                                    iconName = category.CategoryImagePath;
                                }
                                break;
                            case "Color":
                                var colorTagWhereId = UserDataService.GetColorTag(id);

                                if (colorTagWhereId != null)
                                {
                                    // Id 13 gets the "multi_color" image without a colour tag. Id
                                    // 8 and every other id keep the ColorTag so the element can
                                    // tint its icon, with id 8 using a separate white image.
                                    if (id == 13)
                                    {
                                        iconName = "multi_color";
                                        imageTypeId = 1;
                                    }
                                    else if (id == 8)
                                    {
                                        iconName = "color_white_tag";
                                        imageTypeId = 1;
                                        colorTag = colorTagWhereId;
                                    }
                                    else
                                    {
                                        iconName = "color_tag";
                                        imageTypeId = 1;
                                        colorTag = colorTagWhereId;
                                    }
                                }
                                break;
                            case "feature":
                                var featureTagWhereId = UserDataService.GetFeatureTag(id);
                                if (featureTagWhereId != null)
                                {
                                    iconName = featureTagWhereId.FeatureTagThumbnail;
                                }
                                break;
                        }
                        // Stops at the first label present, even when its lookup failed. For
                        // example, a requirement with both Brand and Type conditions is always
                        // shown by its Brand.
                        break;
                    }
                }
            }
            else
            {
                // "BoutiqueFurniture" requirements use the furniture label order. Here "Brand"
                // resolves to a manufacturer and "Type" to a furniture type, instead of a brand
                // and an item category.
                foreach (var label in BoutiqueRequirementGoPriority)
                {
                    var requirementContent = requirement.Conditions.Where(x => x.Label == label).FirstOrDefault();
                    if (requirementContent != null)
                    {
                        var id = requirementContent.IntValue > 0 ? requirementContent.IntValue : requirementContent.IntValueOr;
                        switch (label)
                        {
                            case "Furniture":
                                var furniture = UserDataService.GetFurniture(id);
                                if (furniture != null)
                                {
                                    iconName = furniture.GetThumbnail();
                                }
                                break;
                            case "Wallpaper":
                                var wallpaper = UserDataService.GetWallpaper(id);
                                if (wallpaper != null)
                                {
                                    iconName = wallpaper.WallpaperThumbnail;
                                }
                                break;
                            case "FloorTile":
                                var floorTile = UserDataService.GetFloorTile(id);
                                if (floorTile != null)
                                {
                                    iconName = floorTile.FloorTileThumbnail;
                                }
                                break;
                            case "Brand":
                                var manufacturer = UserDataService.GetManufacturer(id);
                                if (manufacturer != null)
                                {
                                    iconName = manufacturer.ManufacturerImagePath;
                                    imageTypeId = 0;
                                    isBrandName = true;
                                }
                                break;
                            case "Collection":
                                var mysterySet = GameController.Instance.MysteryService.GetMysterySetById(id);
                                if (mysterySet != null)
                                {
                                    iconName = mysterySet.FullIconPath;
                                    imageTypeId = 0;
                                }
                                break;
                            case "Deal":
                                var deal = UserDataService.GetSpecialDeal(id);
                                if (deal != null)
                                {
                                    iconName = deal.GetThumbnail();
                                    imageTypeId = 0;
                                }
                                break;
                            case "Type":
                                var furnitureType = UserDataService.GetFurnitureType(id);
                                if (furnitureType != null)
                                {
                                    iconName = furnitureType.FurnitureImagePath;
                                    imageTypeId = 0;
                                }
                                break;
                            case "Color":
                                var colorTagWhereId = UserDataService.GetColorTag(id);

                                if (colorTagWhereId != null)
                                {
                                    if (id == 13)
                                    {
                                        iconName = "multi_color";
                                        imageTypeId = 1;
                                    }
                                    else if (id == 8)
                                    {
                                        iconName = "color_white_tag";
                                        imageTypeId = 1;
                                        colorTag = colorTagWhereId;
                                    }
                                    else
                                    {
                                        iconName = "color_tag";
                                        imageTypeId = 1;
                                        colorTag = colorTagWhereId;
                                    }
                                }
                                break;
                            case "feature":
                                var featureTagWhereId = UserDataService.GetFeatureTag(id);
                                if (featureTagWhereId != null)
                                {
                                    iconName = featureTagWhereId.FeatureTagThumbnail;
                                }
                                break;
                        }
                        break;
                    }
                }
            }

            // && binds tighter than ||. The player counts as in the required boutique when the
            // current boutique matches either positive id, or when neither id is set. For example,
            // BoutiqueId 3, BoutiqueIdOr 0 and current boutique 5 give false.
            var inRequiredBoutique = requirement.BoutiqueId > 0 && GameController.Instance.CurrentBoutiqueId == requirement.BoutiqueId ||
                requirement.BoutiqueIdOr > 0 && GameController.Instance.CurrentBoutiqueId == requirement.BoutiqueIdOr ||
                requirement.BoutiqueId == 0 && requirement.BoutiqueIdOr == 0;
            // Outside the required boutique, the boutique icon replaces whatever was chosen above,
            // and BoutiqueId takes precedence over BoutiqueIdOr. In the example, iconName becomes
            // "boutique_icon_3" with imageTypeId 1.
            if (!inRequiredBoutique)
            {
                if (requirement.BoutiqueId > 0)
                {
                    iconName = string.Format("boutique_icon_{0}", requirement.BoutiqueId);
                    imageTypeId = 1;
                }
                else if (requirement.BoutiqueIdOr > 0)
                {
                    iconName = string.Format("boutique_icon_{0}", requirement.BoutiqueIdOr);
                    imageTypeId = 1;
                }
            }
            else if (iconName == null && imageTypeId == 0 && requirement.MetaCategoryId == 0 && requirement.MetaCategoryIdOr == 0 && requirement.Quantity != -1)
            {
                // Reached only when no icon was found, no meta category is set and Quantity is not
                // -1. Stock-item requirements fall back to a shoes image, and all other types fall
                // back to a question mark.
                if (requirement.RequirementType == "BoutiqueStockItem")
                {
                    iconName = "category_shoes";
                }
                else
                {
                    iconName = "question_mark";
                }
                imageTypeId = 1;
            }

            // Each element receives this panel's go handler and not-met handler as callbacks, so
            // its clicks route back into OnRequirementGoClicked and
            // OnRequirementNotMetInfoClicked.
            Collection.Add(new ContestRequirementElementViewModel(requirement, OnRequirementGoClicked, OnRequirementNotMetInfoClicked, true, iconName, imageTypeId, colorTag, isBrandName));
        }

        // Requires both the requirement service's own check and a Boutique position. Opening from
        // elsewhere disables submit even when every requirement is met.
        CanSubmit = GameController.Instance.ContestRequirementService.CanSubmit() && PositionType == ContestIndicatorPosition.Boutique;
    }

    /// <summary>
    /// Calls Update on each element built by _setActiveContest. Collection is null until Init has
    /// run.
    /// </summary>
    public void RefreshStatusMessage()
    {
        foreach (var task in Collection)
        {
            task.Update();
        }
    }

    #endregion

    #region State Handling

    /// <summary>
    /// The panel closes before the not-met panel is shown.
    /// </summary>
    protected void OnRequirementNotMetInfoClicked()
    {
        DoClose();
        GameController.Instance.ShowRequirementNotMetPanel();
    }

    /// <summary>
    /// First checks boutique location. If the requirement names a boutique and the player is in
    /// neither one, it highlights that boutique (BoutiqueId first, then BoutiqueIdOr), cancels the
    /// wallpaper service, and closes without a go parameter. Otherwise the requirement type decides
    /// whether a shortcut parameter is stored before closing.
    /// </summary>
    protected void OnRequirementGoClicked(ContestRequirement req, bool boo)
    {
        if(req.BoutiqueId > 0 || req.BoutiqueIdOr > 0)
        {
            var inRequiredBoutique = false;
            if(req.BoutiqueId > 0 && GameController.Instance.CurrentBoutiqueId == req.BoutiqueId)
            {
                inRequiredBoutique = true;
            }

            if (req.BoutiqueIdOr > 0 && GameController.Instance.CurrentBoutiqueId == req.BoutiqueIdOr)
            {
                inRequiredBoutique = true;
            }

            if(!inRequiredBoutique)
            {
                Boutique bout = null;
                if (req.BoutiqueId > 0) {
                    bout = UserDataService.GetBoutique(req.BoutiqueId);
                } else {
                    bout = UserDataService.GetBoutique(req.BoutiqueIdOr);
                }
                if (bout != null)
                {
                    GameController.Instance.MainMenuViewModel.MultiBoutiquesPanelViewModel.HighlightBoutique(bout);
                }
                else {
                    Debug.LogError("Invalid boutique for shortcut");
                }
                GameController.Instance.WallpaperService.Cancel();

                DoClose();
                return;
            }
        }

        // A dress-up requirement stores a shortcut only while the dress-up tab is open and
        // Quantity is at least 1. The first matching label in the dress-up order wins. The panel
        // closes at the end either way.
        if (req.RequirementType == "FashionDressStaff")
        {
            if (GameController.Instance.IsDressupTabOpen)
            {
                if(req.Quantity >= 1)
                {
                    ContestRequirementContent shortcutConditionReq = null;
                    var priority = DressupRequirementGoPriority;
                    foreach (var label in priority)
                    {
                        shortcutConditionReq = req.Conditions.Where(x => x.Label == label).FirstOrDefault();

                        if (shortcutConditionReq != null)
                        {
                            _goParameter = new ContestRequirementGoParameter
                            {
                                ShortcutCondition = shortcutConditionReq,
                                Requirement = req
                            };
                            break;
                        }
                    }
                }
            }
        }else if(req.RequirementType == "BoutiqueDressStaff" || req.RequirementType == "BoutiqueMannequin")
        {
            // Staff and mannequin requirements store no shortcut. They close the panel and return
            // to normal state.
            DoClose();
            StateService.Instance.GoToNormalState();
            return;
        }
        else if (req.RequirementType == "BoutiqueStockItem")
        {
            // Stock items search the stock label order, which has no AwardItem and no furniture
            // labels. The method returns before the shared close at the end.
            if (req.Quantity >= 1)
            {
                ContestRequirementContent shortcutConditionReq = null;
                var priority = BoutiqueStockRequirementGoPriority;
                foreach (var label in priority)
                {
                    shortcutConditionReq = req.Conditions.Where(x => x.Label == label).FirstOrDefault();

                    if (shortcutConditionReq != null)
                    {
                        _goParameter = new ContestRequirementGoParameter
                        {
                            ShortcutCondition = shortcutConditionReq,
                            Requirement = req
                        };
                        break;
                    }
                }
            }
            DoClose();
            return;
        }
        else
        {
            // Every other type searches the furniture label order.
            if (req.Quantity >= 1)
            {
                ContestRequirementContent shortcutConditionReq = null;
                var priority = BoutiqueRequirementGoPriority;
                foreach (var label in priority)
                {
                    shortcutConditionReq = req.Conditions.Where(x => x.Label == label).FirstOrDefault();

                    if (shortcutConditionReq != null)
                    {
                        _goParameter = new ContestRequirementGoParameter
                        {
                            ShortcutCondition = shortcutConditionReq,
                            Requirement = req
                        };
                        break;
                    }
                }
            }
        }
        

        // Closing leads to Dispose, which hands _goParameter to the requester. It is still null
        // when no label matched or Quantity was below 1.
        DoClose();
    }

    public Contest Contest
    {
        get { return _contest; }
    }

    /// <summary>
    /// Refreshes RemainTime once per second for as long as a contest is loaded. _createdCountDown
    /// is true while the loop runs and is cleared when it ends.
    /// </summary>
    IEnumerator CheckProcessCountDown()
    {
        _createdCountDown = true;
        while (_contest != null)
        {
            RemainTime = GameController.Instance.ContestService.GetContestEnterRemainingTime(_contest);
            yield return new ContinueAfterSeconds(1);
        }

        _createdCountDown = false;
    }

    #endregion

    /// <summary>
    /// The requester's callback runs before base disposal, so it receives the shortcut chosen in
    /// OnRequirementGoClicked. IsGoContest is set only by _submit after a non-null contest check,
    /// so Contest is loaded when it is read here.
    /// </summary>
    protected override void Dispose(Boolean disposing)
    {
        if(RequestedBy != null && RequestedBy.CallBack != null)
        {
            RequestedBy.CallBack(_goParameter);
        }

        base.Dispose(disposing);

        if (IsGoContest)
        {
            StateService.Instance.GoToContestState(Contest.ContestId, true);
        }
    }

    #region Private Fields

    private Contest _contest;
    private ContestRequirementGoParameter _goParameter;
    private bool _createdCountDown;
    private float _stopGameTime;
    /// <summary>
    /// Label order for dress-up shortcuts and icons: the first label found among a requirement's
    /// conditions decides.
    /// </summary>
    private string[] DressupRequirementGoPriority = new string[] { "SpecificItem", "AwardItem", "Brand", "Collection", "Deal", "Type", "Color", "feature" };
    /// <summary>
    /// Same precedence rule for furniture requirements. Furniture, wallpaper and floor tile come
    /// before the shared labels.
    /// </summary>
    private string[] BoutiqueRequirementGoPriority = new string[] { "Furniture", "Wallpaper", "FloorTile", "Brand", "Collection", "Deal", "Type", "Color", "feature" };
    /// <summary>
    /// Used only for stock-item shortcuts in OnRequirementGoClicked, not for icon selection.
    /// </summary>
    private string[] BoutiqueStockRequirementGoPriority = new string[] { "SpecificItem", "Brand", "Collection", "Deal", "Type", "Color", "feature" };
    #endregion

}
