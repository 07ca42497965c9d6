/*
 * Drives a filter panel for one of three screens: dress-up, order or decorate. Init picks that
 * screen's stored settings from UserDataService and builds one top-level element per category
 * name. Each element is marked enabled when the stored settings narrow that category. Clicking an
 * element goes through OnElementClick, which refills SubElementCollection with that category's
 * tags. Each tag toggle reaches OnTagSelected, which edits filterParm, recomputes the element's
 * flag and writes filterParm back to the service, while ResetFilter swaps in a fresh FilterParm.
 * After each of these steps the reset button is enabled exactly when at least one element is
 * enabled.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

/// <summary>
/// Inherits from BaseViewModel, which supplies the UserDataService and RequestedBy members this
/// class uses without declaring them.
/// </summary>
public class FilterViewModel : BaseViewModel
{
    private Cirrious.MvvmCross.Plugins.Messenger.MvxSubscriptionToken _updateStatusToken;
    private bool _subElementChanged;
    private bool _ResetFilterButtonEnabled;
    private ObservableCollection<FilterSubElementViewModel> _subElementCollection;
    /// <summary>
    /// Settings object for the current screen, taken from UserDataService in Init; every other
    /// method reads or replaces it, so Init must run before anything else.
    /// </summary>
    private FilterParm filterParm;
    /// <summary>
    /// The tag sources below are taken by reference from the owning screen's view model in Init;
    /// FilterTimeDict is only set for the order view and FilterTattooList only for the dress-up
    /// view.
    /// </summary>
    private Dictionary<int, string> FilterColorDict;
    private Dictionary<string, int[]> FilterTimeDict;
    private Dictionary<int, string> FilterFeatureDict;
    private List<string> FilterTattooList;
    private List<int> FilterCategoryList;
    private List<int> FilterBrandList;
    /// <summary>
    /// Stays 0 except for the list type and position combinations in Init that assign it 20, 65 or
    /// 105.
    /// </summary>
    public int ExtraOffset = 0;

    /// <summary>
    /// Navigation arguments for Init: PositionType picks which stored settings and tag sources are
    /// used, ListType picks which category names are offered.
    /// </summary>
    public class Parameters
    {
        public FilterPosition PositionType { get; set; }
        public FilterListType ListType { get; set; }
    }

    public FilterPosition PositionType { get; set; }
    /// <summary>
    /// Category names shown as top-level elements, in display order; set once by Init and used
    /// there to validate the remembered selection.
    /// </summary>
    public String[] categoryList { get; set; }

    /// <summary>
    /// Its value means nothing by itself; OnElementClick flips it after each rebuild of
    /// SubElementCollection so a bound view sees a property change every time.
    /// </summary>
    public bool SubElementChanged
    {
        get { return _subElementChanged; }
        set
        {			
            _subElementChanged = value;
            RaisePropertyChanged(() => SubElementChanged);
        }
    }

    /// <summary>
    /// True when any element in Collection is enabled; kept up to date by UpdateResetButtonState.
    /// </summary>
    public bool ResetFilterButtonEnabled
    {
        get { return _ResetFilterButtonEnabled; }
        set
        {			
            _ResetFilterButtonEnabled = value;
            RaisePropertyChanged(() => ResetFilterButtonEnabled);
        }
    }

    public ObservableCollection<FilterElementViewModel> Collection { get; private set; }
    /// <summary>
    /// Created lazily as an empty collection so OnElementClick can call Clear and AddRange on first
    /// use; the setter replaces the instance and notifies, whereas OnElementClick refills the
    /// existing one in place.
    /// </summary>
    public ObservableCollection<FilterSubElementViewModel> SubElementCollection
    {
        get
        {
            if (_subElementCollection == null)
                _subElementCollection = new ObservableCollection<FilterSubElementViewModel>(new List<FilterSubElementViewModel>());
            return _subElementCollection;
        } 
        set
        {
            _subElementCollection = value;
            RaisePropertyChanged(() => SubElementCollection);
        }
    }

    /// <summary>
    /// Sets filterParm, Collection and the tag sources, so it must run first. Order of steps:
    /// select settings, choose category names, build elements, load tag sources, compute each
    /// element's enabled flag, then restore the selected element and the reset button state.
    /// </summary>
    public void Init(Parameters param)
    {
        PositionType = param.PositionType;

        var userDataService = Mvx.Resolve<UserDataService>();
        // Any position other than dress-up and order, the decorate view included, uses the
        // decorate settings.
        if (PositionType == FilterPosition.DressupView)
        {
            filterParm = userDataService.DressupFilterParm;
        }
        else if(PositionType == FilterPosition.OrderView)
        {
            filterParm = userDataService.OrderFilterParm;
        }
        else
        {
            filterParm = userDataService.DecoFilterParm;
        }
        _subElementChanged = false;

		// ListType chooses the category list and PositionType adjusts it, adding Time only for the
		// order view and Used only for the dress-up view. Every branch starts with Feature, which
		// the selected-element fallback below relies on. Example: Furniture in the order view
		// gives seven names: Feature, Color, Owned, Time, Category, Brand, Quest.
		if (param.ListType == FilterListType.Tattoo) {
            categoryList = new String[] { "Feature", "Color","Owned","Quest" };
		} else if (param.ListType == FilterListType.Brand || param.ListType == FilterListType.AllLook) {
            if (PositionType == FilterPosition.DressupView)
            {
                categoryList = new String[] { "Feature", "Color", "Owned", "Category", "Quest", "Used" };
            }
            else if (PositionType == FilterPosition.OrderView)
            {
                categoryList = new String[] { "Feature", "Color", "Owned", "Time","Category", "Quest" };
                this.ExtraOffset = 65;
            }
            else
            {
                categoryList = new String[] { "Feature", "Color", "Owned", "Category", "Quest" };
            }
		} else if (param.ListType == FilterListType.Look || param.ListType == FilterListType.WallandTile) {
            if (PositionType == FilterPosition.DressupView)
            {
                categoryList = new String[] { "Feature", "Color", "Owned", "Brand", "Quest", "Used" };
            }
            else
            {
                categoryList = new String[] { "Feature", "Color", "Owned", "Quest" };
            }
		} else if (param.ListType == FilterListType.Award || param.ListType == FilterListType.VipShop) {
            if (PositionType == FilterPosition.DressupView)
            {
                categoryList = new String[] { "Feature", "Color", "Owned", "Category", "Used" };
            }
            else
            {
                categoryList = new String[] { "Feature", "Color", "Owned", "Category" };
            }
		} else if (param.ListType == FilterListType.Furniture || param.ListType == FilterListType.AllFurniture) {
            if (PositionType == FilterPosition.DressupView)
            {
                categoryList = new String[] { "Feature", "Color", "Owned", "Category", "Brand", "Quest", "Used" };
                this.ExtraOffset = 105;
            }
            else if (PositionType == FilterPosition.OrderView)
            {
                categoryList = new String[] { "Feature", "Color", "Owned","Time", "Category", "Brand", "Quest" };
                this.ExtraOffset = 65;
            }
            else
            {
                categoryList = new String[] { "Feature", "Color", "Owned", "Category", "Brand", "Quest" };
                this.ExtraOffset = 65;
            }
		} else {
            if (PositionType == FilterPosition.DressupView)
            {
                categoryList = new String[] { "Feature", "Color", "Owned", "Brand", "Quest", "Used" };
                this.ExtraOffset = 20;
            }
            else if (PositionType == FilterPosition.OrderView)
            {
                categoryList = new String[] { "Feature", "Color", "Owned", "Time", "Brand", "Quest", "Used" };
            }
            else
            {
                categoryList = new String[] { "Feature", "Color", "Owned", "Brand", "Quest" };
            }
		}
        var elements = new List<FilterElementViewModel>();
        for(var i=0; i < categoryList.Length; i++)
        {
            // Each element starts not enabled and calls OnElementClick with its own name when
            // clicked.
            var filterVM = new FilterElementViewModel(categoryList[i], OnElementClick, false);
            elements.Add(filterVM);
          
        }
        Collection = new ObservableCollection<FilterElementViewModel>(elements);
        // Tag sources come from the screen that opened the filter; the decorate branch fills the
        // category and brand lists from furniture type and manufacture id lists, and only the
        // order branch provides time ranges.
        if (PositionType == FilterPosition.DressupView)
        {
            FilterColorDict = GameController.Instance.MainMenuViewModel.DressupViewModel.FilterColorDict;
            FilterFeatureDict = GameController.Instance.MainMenuViewModel.DressupViewModel.FilterFeatureDict;
            FilterCategoryList = GameController.Instance.MainMenuViewModel.DressupViewModel.FilterCategoryList;
            FilterBrandList = GameController.Instance.MainMenuViewModel.DressupViewModel.FilterBrandList;
            FilterTattooList = GameController.Instance.MainMenuViewModel.DressupViewModel.FilterTattooList;
        }
        else if(PositionType == FilterPosition.OrderView)
        {
            FilterColorDict = GameController.Instance.MainMenuViewModel.OrderViewModel.AssetPanel.FilterColorDict;
            FilterTimeDict = GameController.Instance.MainMenuViewModel.OrderViewModel.AssetPanel.FilterTimeDict;
            FilterFeatureDict = GameController.Instance.MainMenuViewModel.OrderViewModel.AssetPanel.FilterFeatureDict;
            FilterCategoryList = GameController.Instance.MainMenuViewModel.OrderViewModel.AssetPanel.FilterCategoryList;
            FilterBrandList = GameController.Instance.MainMenuViewModel.OrderViewModel.AssetPanel.FilterBrandList;
        }
        else
        {
            FilterColorDict = GameController.Instance.MainMenuViewModel.DecorateViewModel.BuildViewModel.FilterColorDict;
            FilterFeatureDict = GameController.Instance.MainMenuViewModel.DecorateViewModel.BuildViewModel.FilterFeatureDict;
            FilterCategoryList = GameController.Instance.MainMenuViewModel.DecorateViewModel.BuildViewModel.FilterFurnitureTypeIdList;
            FilterBrandList = GameController.Instance.MainMenuViewModel.DecorateViewModel.BuildViewModel.FilterManufactureIdList;
        }

        // An element's FilterEnabled means its category currently narrows the results.
        foreach(var item in Collection)
        {
            if (item.FilterDetail.Equals("Owned"))
            {
                // Owned is enabled unless both owned and not-owned items are shown; showOwned true
                // with showNotOwn false enables it, both true leaves it off.
                item.FilterEnabled = (filterParm.showOwned == true && filterParm.showNotOwn == true) ? false : true;
            }
            else if(item.FilterDetail.Equals("Color"))
            {
                bool isfound = false;
                // Enabled when any id and name pair offered by the screen is also in the stored
                // color selection; the pair is compared as a whole, so both id and name must
                // match.
                for(var i=0; i < FilterColorDict.Count; i++)
                {
                    if(filterParm.colorIdDict.Contains(FilterColorDict.ElementAt(i)))
                    {
                        isfound = true;
                        break;
                    }
                }
                item.FilterEnabled = isfound;
            }
            else if (item.FilterDetail.Equals("Feature"))
            {
                bool isfound = false;
                for (var i = 0; i < FilterFeatureDict.Count; i++)
                {
                    if (filterParm.featureIdDict.Contains(FilterFeatureDict.ElementAt(i)))
                    {
                        isfound = true;
                        break;
                    }
                }
                item.FilterEnabled = isfound;
            }
            else if (item.FilterDetail.Equals("Category"))
            {
                bool isfound = false;
                // Category and Brand follow the same rule with integer ids: enabled if any offered
                // id is in the stored list.
                for (var i = 0; i < FilterCategoryList.Count; i++)
                {
                    if (filterParm.categoryIdList.Contains(FilterCategoryList.ElementAt(i)))
                    {
                        isfound = true;
                        break;
                    }
                }
                item.FilterEnabled = isfound;
            }
            else if (item.FilterDetail.Equals("Brand"))
            {
                bool isfound = false;
                for (var i = 0; i < FilterBrandList.Count; i++)
                {
                    if (filterParm.brandIdList.Contains(FilterBrandList.ElementAt(i)))
                    {
                        isfound = true;
                        break;
                    }
                }
                item.FilterEnabled = isfound;
            }
            else if (item.FilterDetail.Equals("Quest"))
            {
                // Enabled when showQuestItem is false, the same rule OnTagSelected applies when
                // the Quest tag changes.
                item.FilterEnabled = (filterParm.showQuestItem == true) ? false : true;
            }
            else if (item.FilterDetail.Equals("Used"))
            {
                item.FilterEnabled = (filterParm.showUsed == true && filterParm.showNotUsed == true) ? false : true;
            }
            else if (item.FilterDetail.Equals("Time") && PositionType == FilterPosition.OrderView)
            {
                // Matched by key only: enabled when any time label offered by the order screen is
                // present in the stored timeDict.
                var isTimeAvailable = false;
                for (var i = 0; i < FilterTimeDict.Count; i++)
                {
                    if (filterParm.timeDict.ContainsKey(FilterTimeDict.ElementAt(i).Key))
                    {
                        isTimeAvailable = true;
                        break;
                    }
                }
                item.FilterEnabled = isTimeAvailable;
            }
        }

        // Falls back to Feature when nothing was remembered or the remembered element is not
        // offered for this list type; every categoryList contains Feature, so the fallback always
        // names an element.
        if (string.IsNullOrEmpty(filterParm.SelectedElement) || !categoryList.Contains(filterParm.SelectedElement))
            filterParm.SelectedElement = "Feature";

        // Builds the tag list for the restored element and marks it selected.
        OnElementClick(filterParm.SelectedElement);
        UpdateResetButtonState();
    }

    /// <summary>
    /// Marks only the element whose name equals filterDetail as selected, remembers that name in
    /// filterParm, and rebuilds SubElementCollection with that category's tags. A name matching no
    /// case leaves the tag list empty.
    /// </summary>
    public void OnElementClick(string filterDetail)
    {
        filterParm.SelectedElement = filterDetail;
        foreach (var item in Collection)
        {
            if (item.FilterDetail == filterDetail)
            {
                item.ItemSelected = true;
            }
            else
            {
                item.ItemSelected = false;
            }
        }
        var collection = new List<FilterSubElementViewModel>();

        switch (filterDetail)
        {
            case "Owned":
                {
                    // Fixed tags; OnTagSelected maps "Owned" to showOwned and "Not" to showNotOwn,
                    // so these strings must stay in step with it.
                    var tagsList = new List<string> { "Owned", "Not" };
                    for (var i = 0; i < tagsList.Count; i++)
                    {
                        var filterSubElementVM = new FilterSubElementViewModel(tagsList.ElementAt(i), FilterSubListType.Owned, PositionType, OnTagSelected);
                        collection.Add(filterSubElementVM);
                    }
                    break;
                }
            case "Color":
                {
                    // Color and Feature tags use the display names (dictionary values), which
                    // OnTagSelected turns back into ids through UserDataService lookups by name.
                    List<string> tagsList = new List<string>();
                    foreach (KeyValuePair<int, string> item in FilterColorDict)
                    {
                        tagsList.Add(item.Value);
                    }
                    for (var i = 0; i < tagsList.Count; i++)
                    {
                        var filterSubElementVM = new FilterSubElementViewModel(tagsList.ElementAt(i).ToString(), FilterSubListType.Color, PositionType, OnTagSelected);
                        collection.Add(filterSubElementVM);
                    }
                    break;
                }
            case "Feature":
                {
                    List<string> tagsList = new List<string>();
                    foreach (KeyValuePair<int, string> item in FilterFeatureDict)
                    {
                        tagsList.Add(item.Value);
                    }
                    for (var i = 0; i < tagsList.Count; i++)
                    {
                        var filterSubElementVM = new FilterSubElementViewModel(tagsList.ElementAt(i).ToString(), FilterSubListType.Feature, PositionType, OnTagSelected);
                        collection.Add(filterSubElementVM);                       
                    }
                    break;
                }
            case "Category":
                {
                    // Category and Brand tags carry the id as text, which OnTagSelected parses
                    // back with int.Parse.
                    List<int> tagsList = FilterCategoryList;
                    for (var i = 0; i < tagsList.Count; i++)
                    {
                        var filterSubElementVM = new FilterSubElementViewModel(tagsList.ElementAt(i).ToString(), FilterSubListType.Category, PositionType, OnTagSelected);
                        collection.Add(filterSubElementVM);
                    }
                    break;
                }
            case "Brand":
                {
                    List<int> tagsList = FilterBrandList;
                    // Sorts ids by brand display name; OrderBy with ToList makes a new list, so
                    // the shared FilterBrandList keeps its own order.
                    tagsList = tagsList.OrderBy(x => this.UserDataService.GetBrand(x).DisplayName).ToList();

                    for (var i = 0; i < tagsList.Count; i++)
                    {
                        var filterSubElementVM = new FilterSubElementViewModel(tagsList.ElementAt(i).ToString(), FilterSubListType.Brand, PositionType, OnTagSelected);
                        collection.Add(filterSubElementVM);                        
                    }
                    break;
                }
            case "Quest":
                {
                    // A single Yes tag; toggling it sets showQuestItem.
                    var filterSubElementVM = new FilterSubElementViewModel("Yes", FilterSubListType.Quest, PositionType, OnTagSelected);
                    collection.Add(filterSubElementVM);
                    break;
                }
            case "Name":
                {
                    // One tag with an empty label; OnTagSelected stores whatever text arrives with
                    // it as FilteringName.
                    var filterSubElementVM = new FilterSubElementViewModel(string.Empty, FilterSubListType.Name, PositionType, OnTagSelected);
                    collection.Add(filterSubElementVM);
                    break;
                }
            case "Part":
                {
                    // Tattoo part names from FilterTattooList, which Init only sets for the
                    // dress-up view.
                    for (var i = 0; i < FilterTattooList.Count; i++)
                    {
                        var filterSubElementVM = new FilterSubElementViewModel(FilterTattooList.ElementAt(i).ToString(), FilterSubListType.Tattoo, PositionType, OnTagSelected);
                        collection.Add(filterSubElementVM);
                    }
                    break;
                }
            case "Used":
                {
                    // OnTagSelected maps "Used" to showUsed and "Unused" to showNotUsed.
                    var tagsList = new List<string> { "Used", "Unused" };
                    for (var i = 0; i < tagsList.Count; i++)
                    {
                        var filterSubElementVM = new FilterSubElementViewModel(tagsList.ElementAt(i), FilterSubListType.Used, PositionType, OnTagSelected);
                        collection.Add(filterSubElementVM);
                    }
                    break;
                }
            case "Time":
                {
                    var tagsList = new List<string>();
                    // Time tags use the range labels (the keys); OnTagSelected looks the label up
                    // in FilterParm.TimeRange.
                    foreach (KeyValuePair<string, int[]> item in FilterTimeDict)
                    {
                        tagsList.Add(item.Key);
                    }
                    for (var i = 0; i < tagsList.Count; i++)
                    {
                        var filterSubElementVM = new FilterSubElementViewModel(tagsList.ElementAt(i), FilterSubListType.Time, PositionType, OnTagSelected);
                        collection.Add(filterSubElementVM);
                    }
                    break;
                }
            default:
                break;
        }

        // OrderBy is stable and false sorts before true, so tags with FilterEnabled true come
        // first and each group keeps its build order. Example: A (off), B (on), C (on) becomes B,
        // C, A.
        collection = collection.OrderBy(x => x.FilterEnabled == false).ToList();
        // The existing collection is refilled rather than replaced, so bindings to it stay
        // attached.
        SubElementCollection.Clear();
        SubElementCollection.AddRange(collection);
        SubElementChanged = !SubElementChanged;
    }

    /// <summary>
    /// Stops at the first enabled element; with none enabled, an empty Collection included, the
    /// button is disabled.
    /// </summary>
    private void UpdateResetButtonState()
    {
        bool hitFilter = false;
        foreach (var item in this.Collection)
        {
            if (item.FilterEnabled)
            {
                hitFilter = true;
                break;
            }
        }

        this.ResetFilterButtonEnabled = hitFilter;
    }

    /// <summary>
    /// Handles one tag toggle: the branch for the given type updates its part of filterParm and
    /// recomputes the flag of that category's element. Then filterParm is stored back in
    /// UserDataService for the current position and the reset button is refreshed.
    /// </summary>
    private void OnTagSelected(string tagName, FilterSubListType type, bool enable)
    {
        var userDataService = Mvx.Resolve<UserDataService>();
        if (type == FilterSubListType.Tattoo)
        {
            // Adds the part name when enabling and it is absent; otherwise removes it, and
            // List.Remove on an absent name changes nothing.
            if (enable && !filterParm.tattooList.Contains(tagName))
            {
                filterParm.tattooList.Add(tagName);
            }
            else
            {
                filterParm.tattooList.Remove(tagName);
            }
            foreach (var item in Collection)
            {
                if (item.FilterDetail.Equals("Part"))
                {
                    bool isfound = false;
                    // The element's flag comes from the tags on screen rather than from
                    // filterParm: enabled if any tag in SubElementCollection has FilterEnabled
                    // set. The Color, Feature, Brand, Category and Time branches repeat this rule.
                    foreach (var elem in SubElementCollection)
                    {
                        if (elem.FilterEnabled)
                        {
                            isfound = true;
                            item.FilterEnabled = true;
                            break;
                        }
                    }
                    if (!isfound)
                        item.FilterEnabled = false;
                    break;
                }
            }
        }

        if (type == FilterSubListType.Color)
        {
            // Presence is checked by name, but the entry is keyed by the color tag id found by
            // looking the name up through UserDataService.
            if (enable && !filterParm.colorIdDict.ContainsValue(tagName))
            {
                filterParm.colorIdDict.Add(UserDataService.GetColorTagByName(tagName).ColorTagId, tagName);
            }
            else
            {
                filterParm.colorIdDict.Remove(UserDataService.GetColorTagByName(tagName).ColorTagId);
            }
            foreach (var item in Collection)
            {
                if (item.FilterDetail.Equals("Color"))
                {
                    bool isfound = false;
                    foreach (var elem in SubElementCollection)
                    {
                        if (elem.FilterEnabled)
                        {
                            isfound = true;
                            item.FilterEnabled = true;
                            break;
                        }
                    }
                    if (!isfound)
                        item.FilterEnabled = false;
                    break;
                }
            }
        }

        if (type == FilterSubListType.Feature)
        {
            if (enable && !filterParm.featureIdDict.ContainsValue(tagName))
            {
                // Like Color, keyed by the feature tag id found from the name.
                filterParm.featureIdDict.Add(UserDataService.GetFeatureByName(tagName).FeatureTagId, tagName);
            }
            else
            {
                filterParm.featureIdDict.Remove(UserDataService.GetFeatureByName(tagName).FeatureTagId);
            }
            foreach (var item in Collection)
            {
                if (item.FilterDetail.Equals("Feature"))
                {
                    bool isfound = false;
                    foreach (var elem in SubElementCollection)
                    {
                        if (elem.FilterEnabled)
                        {
                            isfound = true;
                            item.FilterEnabled = true; break;
                        }
                    }
                    if (!isfound)
                        item.FilterEnabled = false;
                    break;
                }
            }
        }

        if (type == FilterSubListType.Brand)
        {
            // The tag text must be a decimal integer id, since int.Parse throws FormatException on
            // anything else.
            if (enable && !filterParm.brandIdList.Contains(int.Parse(tagName)))
            {
                filterParm.brandIdList.Add(int.Parse(tagName));
            }
            else
            {
                filterParm.brandIdList.Remove(int.Parse(tagName));
            }
            foreach (var item in Collection)
            {
                if (item.FilterDetail.Equals("Brand"))
                {
                    bool isfound = false;
                    foreach (var elem in SubElementCollection)
                    {
                        if (elem.FilterEnabled)
                        {
                            isfound = true;
                            item.FilterEnabled = true; break;
                        }
                    }
                    if (!isfound)
                        item.FilterEnabled = false;
                    break;
                }
            }
        }

        if (type == FilterSubListType.Category)
        {
            if (enable && !filterParm.categoryIdList.Contains(int.Parse(tagName)))
            {
                filterParm.categoryIdList.Add(int.Parse(tagName));
            }
            else
            {
                filterParm.categoryIdList.Remove(int.Parse(tagName));
            }
            foreach (var item in Collection)
            {
                if (item.FilterDetail.Equals("Category"))
                {
                    bool isfound = false;
                    foreach (var elem in SubElementCollection)
                    {
                        if (elem.FilterEnabled)
                        {
                            isfound = true;
                            item.FilterEnabled = true; break;
                        }
                    }
                    if (!isfound)
                        item.FilterEnabled = false;
                    break;
                }
            }
        }

        if (type == FilterSubListType.Owned)
        {
            // Each of the two fixed tags sets its own flag; the element is then enabled unless
            // both flags end up true.
            if (tagName == "Owned")
            {
                filterParm.showOwned = enable;
            }

            if (tagName == "Not")
            {
                filterParm.showNotOwn = enable;
            }
            foreach (var item in Collection)
            {
                if (item.FilterDetail.Equals("Owned"))
                {
                    item.FilterEnabled = (filterParm.showOwned == true && filterParm.showNotOwn == true) ? false : true;
                    break;
                }
            }
        }

        if (type == FilterSubListType.Used)
        {
            if (tagName == "Used")
            {
                filterParm.showUsed = enable;
            }

            if (tagName == "Unused")
            {
                filterParm.showNotUsed = enable;
            }
            foreach (var item in Collection)
            {
                if (item.FilterDetail.Equals("Used"))
                {
                    item.FilterEnabled = (filterParm.showUsed == true && filterParm.showNotUsed == true) ? false : true;
                    break;
                }
            }
        }

        if (type == FilterSubListType.Quest)
        {
            {
                // The toggle state goes straight to showQuestItem, and the element is enabled when
                // it is false.
                filterParm.showQuestItem = enable;
            }
            foreach (var item in Collection)
            {
                if (item.FilterDetail.Equals("Quest"))
                {
                    item.FilterEnabled = (filterParm.showQuestItem == true) ? false : true;
                }
            }
        }

        if (type == FilterSubListType.Name)
        {
            // Stores the typed text and whether name filtering is on; the element named Name
            // mirrors IsFilteringName.
            filterParm.IsFilteringName = enable;
            filterParm.FilteringName = tagName;

            foreach (var item in Collection)
            {
                if (item.FilterDetail.Equals("Name"))
                {
                    item.FilterEnabled = filterParm.IsFilteringName;
                }
            }
        }

        if (type == FilterSubListType.Time)
        {
            // On enable, copies the entry whose key equals the tag label from FilterParm.TimeRange
            // into timeDict; the do-while reads element 0 before checking the count, so TimeRange
            // must not be empty. Otherwise the label is removed from timeDict.
            if (enable && !filterParm.timeDict.ContainsKey(tagName))
            {
                int i = 0;
                do
                {
                    var timeRange = FilterParm.TimeRange.ElementAt(i);
                    if (timeRange.Key.Equals(tagName))
                    {
                        filterParm.timeDict.Add(FilterParm.TimeRange.ElementAt(i).Key, FilterParm.TimeRange.ElementAt(i).Value);
                    }
                    i++;
                }
                while (i < FilterParm.TimeRange.Count);
            }
            else
            {
                filterParm.timeDict.Remove(tagName);
            }
            foreach (var item in Collection)
            {
                if (item.FilterDetail.Equals("Time"))
                {
                    bool isfound = false;
                    foreach (var elem in SubElementCollection)
                    {
                        if (elem.FilterEnabled)
                        {
                            isfound = true;
                            item.FilterEnabled = true; break;
                        }
                    }
                    if (!isfound)
                        item.FilterEnabled = false;
                    break;
                }
            }
        }

        // Writes the edited settings back for the current position; only the dress-up view is
        // re-filtered at once, and only when its view model exists.
        if (PositionType == FilterPosition.DressupView)
        {
            userDataService.DressupFilterParm = filterParm;
            if (GameController.Instance.MainMenuViewModel.DressupViewModel != null)
                GameController.Instance.MainMenuViewModel.DressupViewModel.Filter(userDataService.DressupFilterParm);
        }
        else if(PositionType == FilterPosition.OrderView)
        {
            userDataService.OrderFilterParm = filterParm;
        }
        else if(PositionType == FilterPosition.DecorateView)
        {
            userDataService.DecoFilterParm = filterParm;
        }

        UpdateResetButtonState();

    }

    /// <summary>
    /// Base disposal runs only when RequestedBy and its CallBack are both set; otherwise this
    /// override does nothing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (RequestedBy != null && RequestedBy.CallBack != null)
        {
            base.Dispose(disposing);
        }
    }

    #region Commands

    private ICommand _resetCommand;
    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public ICommand ResetCommand
    {
        get
        {
            return _resetCommand ?? (_resetCommand = new MvxCommand(() =>
            {
                ResetFilter();
            }));
        }
    }

    /// <summary>
    /// Replaces filterParm with a fresh FilterParm of type NONE, keeping only the selected element,
    /// then sets the type matching the position and stores it. Every element ends with
    /// FilterEnabled false, so UpdateResetButtonState then disables the reset button.
    /// </summary>
    private void ResetFilter()
    {
        var userDataService = Mvx.Resolve<UserDataService>();
        string currtag = filterParm.SelectedElement;
        filterParm = new FilterParm(FilterParm.FilterTypeEnum.NONE);
        filterParm.SelectedElement = currtag;

        // A position that is none of the three leaves FilterType as NONE and stores nothing in
        // UserDataService.
        if (PositionType == FilterPosition.DressupView)
        {
            filterParm.FilterType = FilterParm.FilterTypeEnum.DRESS_UP;
            userDataService.DressupFilterParm = filterParm;
            if (GameController.Instance.MainMenuViewModel.DressupViewModel != null)
                GameController.Instance.MainMenuViewModel.DressupViewModel.Filter(userDataService.DressupFilterParm);

        }
        else if(PositionType == FilterPosition.OrderView)
        {
            filterParm.FilterType = FilterParm.FilterTypeEnum.ORDER;
            userDataService.OrderFilterParm = filterParm;
        }
        else if(PositionType == FilterPosition.DecorateView)
        {
            filterParm.FilterType = FilterParm.FilterTypeEnum.DECO;
            userDataService.DecoFilterParm = filterParm;
        }

        foreach (var item in Collection)
        {
            if (item.FilterEnabled)
            {
                item.FilterEnabled = false;
            }
        }
        // Rebuilds the tag list for the still-selected element once the new settings are in place.
        OnElementClick(filterParm.SelectedElement);
        UpdateResetButtonState();
    }

    #endregion
}
