/*
 * Builds the rows of a filter panel. FilterElementViewModel is a simple named entry whose command
 * hands its name to a callback. FilterSubElementViewModel is one option within a filter list. Its
 * constructor picks the stored filter parameters for the dressup, order or decorate screen. Then,
 * by FilterSubListType, it sets the display style (color, multicolor, brand, category, yes/no or
 * feature), looks up a display name and image, and reads its initial on/off state from those
 * parameters. Its select command flips that state and reports the detail string, type and new
 * state to the owner.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;


public class FilterElementViewModel : BaseViewModel
{
    private Action<string> _selectedCB;
    private string _filterDetail;
    private bool _filterEnabled;
    private bool _itemSlected;

    /// <summary>
    /// Both cb and the starting enabled state are optional. With no cb, the select command does
    /// nothing.
    /// </summary>
    public FilterElementViewModel(string filterName, Action<string> cb = null, bool filterEnabled = false)
    {
        _selectedCB = cb;
        _filterEnabled = filterEnabled;
        _filterDetail = filterName;
    }

    public string FilterDetail
    {
        get { return _filterDetail; }
    }

    public bool FilterEnabled
    {
        get { return _filterEnabled; }
        set { _filterEnabled = value; this.RaisePropertyChanged(() => FilterEnabled); }
    }

    public bool ItemSelected
    {
        get { return _itemSlected; }
        set { _itemSlected = value; this.RaisePropertyChanged(() => ItemSelected); }
    }

    MvxCommand _selectTaskCommand;
    public ICommand SelectFilterTypeCommand
    {
        get
        {
            // The command is created on first access and reused. It passes FilterDetail, the name
            // given to the constructor.
            return _selectTaskCommand ?? (_selectTaskCommand = new MvxCommand(
                () =>
                {
                    if (_selectedCB != null)
                    {
                        _selectedCB(FilterDetail);
                    }
                }));
        }
    }
}

public class FilterSubElementViewModel : BaseViewModel
{
    private Action<string, FilterSubListType, bool> _selectedCB;
    public FilterSubListType Type;
    private string _filterDetail;
    private string _filterName;
    private bool _filterEnabled;
    private bool _isColor;
    private bool _isBrand;
    private bool _isCategory;
    private bool _isYesNo;
    private bool _isFeature;
    private bool _showName;

    private string _categorySpriteName;
    private string _brandSpriteName;

    private string _textureFeatureName;

    private Color _spriteColor;

    private bool _IsMutliColor;

    private bool _updateContent;

    private string _FilterNameText = "None";

    /// <summary>
    /// filterName is a display string for most types. For Brand and Category it must parse as an
    /// integer id, or int.Parse throws before any lookup.
    /// </summary>
    public FilterSubElementViewModel(string filterName, FilterSubListType filterSubListType, FilterPosition filterPositionType, Action<string, FilterSubListType, bool> cb = null)
    {
        UserDataService udService = Mvx.Resolve<UserDataService>();
        FilterParm filterParm;
        // Any position other than DressupView or OrderView reads the decorate parameters.
        if (filterPositionType == FilterPosition.DressupView)
        {
            filterParm = udService.DressupFilterParm;
        }
        else if (filterPositionType == FilterPosition.OrderView)
        {
            filterParm = udService.OrderFilterParm;
        }
        else
        {
            filterParm = udService.DecoFilterParm;
        }
        _selectedCB = cb;
        _filterName = filterName;
        _filterDetail = filterName;
        Type = filterSubListType;

        // Defaults are no special style, name shown and a white sprite. Each branch below
        // overrides only what applies to its type.
        _isColor = false;
        _IsMutliColor = false;
        _isCategory = false;
        _isBrand = false;
        _isYesNo = false;
        _isFeature = false;
        _showName = true;

        SpriteColor = Color.white;

        // Tattoo is a yes/no row but reads no stored state, so it starts disabled.
        if (Type == FilterSubListType.Tattoo)
        {
            _isYesNo = true;
            _showName = false;
        }
        else if (Type == FilterSubListType.Owned)
        {
            _isYesNo = true;
            _showName = false;
            // Only the exact details "Owned" and "Not" map to stored flags. Any other string
            // leaves the row disabled.
            if (_filterDetail == "Owned")
            {
                _filterEnabled = filterParm.showOwned;
            }
            if (_filterDetail == "Not")
            {
                _filterEnabled = filterParm.showNotOwn;
            }
        }
        else if (Type == FilterSubListType.Brand)
        {
            int manufacturerID = int.Parse(_filterDetail);
            // Decorate screens resolve the id as a manufacturer and other screens as a brand.
            // Either way, the row is on when the id is in brandIdList.
            if (filterPositionType == FilterPosition.DecorateView)
            {
                _filterName = UserDataService.GetManufacturer(manufacturerID).DisplayName;
                BrandSpriteName = UserDataService.GetManufacturer(manufacturerID).ManufacturerImagePath;
            }
            else
            {

                _filterName = UserDataService.GetBrand(manufacturerID).DisplayName;
                BrandSpriteName = UserDataService.GetBrand(manufacturerID).BrandImagePath;
            }

            _isBrand = true;
            _showName = false;
            _filterEnabled = filterParm.brandIdList.Contains(manufacturerID);
        }
        else if (Type == FilterSubListType.Color)
        {
            _filterName = _filterDetail;
            // "Multi Color" gets the multicolor style with no tag lookup. Other names take their
            // RGB from the matching ColorTag and stay white if none is found.
            if (_filterName.Equals("Multi Color"))
            {
                _IsMutliColor = true;
                _isColor = false;
            }
            else
            {
                _IsMutliColor = false;
                _isColor = true;
                ColorTag colorTag = UserDataService.GetColorTagByName(_filterName);
                if (colorTag != null)
                {
                    SpriteColor = new Color(colorTag.Red, colorTag.Green, colorTag.Blue);
                }
            }

            // Colors are matched by name against the dictionary's values, whereas Time matches
            // against the keys.
            _filterEnabled = filterParm.colorIdDict.ContainsValue(_filterName);
        }
        else if (Type == FilterSubListType.Time)
        {
            _filterEnabled = filterParm.timeDict.ContainsKey(_filterName);
        }
        else if (Type == FilterSubListType.Category)
        {
            int categoryTypeID = int.Parse(_filterDetail);
            if (filterPositionType == FilterPosition.DecorateView)
            {
                CategorySpriteName = UserDataService.GetFurnitureType(categoryTypeID).FurnitureImagePath;
                _filterName = UserDataService.GetFurnitureType(categoryTypeID).DisplayName;
            }
            else
            {
                // A failed category lookup is logged with its id and the row is still built, with
                // _filterName left as the raw id text. Parse errors from above are not caught
                // here.
                try
                {
                    CategorySpriteName = UserDataService.GetCategory(categoryTypeID).CategoryImagePath;
                    _filterName = UserDataService.GetCategory(categoryTypeID).DisplayName;
                }
                catch (Exception e)
                {
                    Debug.LogError(categoryTypeID);
                    Debug.LogError(e);
                }
            }
            _isCategory = true;
            _filterEnabled = filterParm.categoryIdList.Contains(categoryTypeID);
        }
        else if (Type == FilterSubListType.Feature)
        {
            _filterName = _filterDetail;
            // Features match by name against the values of featureIdDict. The thumbnail is set
            // only if a tag of that name exists.
            _filterEnabled = filterParm.featureIdDict.ContainsValue(_filterDetail);
            FeatureTag ft = UserDataService.GetFeatureByName(_filterDetail);
            if (ft != null)
            {
                TextureFeatureName = ft.FeatureTagThumbnail;
            }
            _isFeature = true;

        }
        else if (Type == FilterSubListType.Quest)
        {
            _isYesNo = true;
            _showName = false;
            _filterEnabled = filterParm.showQuestItem;
        }
        else if (Type == FilterSubListType.Name)
        {
            //setting visibility of what the user typed in the search box
            _isYesNo = false;

            // The typed search text replaces the default "None" only while name filtering is on.
            _filterEnabled = filterParm.IsFilteringName;
            if (_filterEnabled)
            {
                FilterNameText = filterParm.FilteringName;
            }
        }
        else if (Type == FilterSubListType.Used)
        {
            _isYesNo = true;
            _showName = false;
            // As with Owned, only "Used" and "Unused" read stored flags.
            if (_filterDetail == "Used")
            {
                _filterEnabled = filterParm.showUsed;
            }
            if (_filterDetail == "Unused")
            {
                _filterEnabled = filterParm.showNotUsed;
            }
        }
        // Flips UpdateContent from false to true, so a change notification fires once the row is
        // built.
        Update();
    }

    public string FilterName
    {
        get { return _filterName; }
    }

    public bool FilterEnabled
    {
        get { return _filterEnabled; }
        set { _filterEnabled = value; this.RaisePropertyChanged(() => FilterEnabled); }
    }

    public bool IsColor
    {
        get { return _isColor; }
    }

    public bool IsBrand
    {
        get { return _isBrand; }
    }

    public bool IsCategory
    {
        get { return _isCategory; }
    }

    public bool IsYesNo
    {
        get { return _isYesNo; }
    }

    public bool IsFeature
    {
        get { return _isFeature; }
    }

    public bool ShowName
    {
        get { return _showName; }
    }

    /// <summary>
    /// This setter, like BrandSpriteName and SpriteColor, raises no change notification. The
    /// constructor is where these values are assigned.
    /// </summary>
    public string CategorySpriteName
    {
        get { return _categorySpriteName; }
        set { _categorySpriteName = value; }
    }

    public string BrandSpriteName
    {
        get { return _brandSpriteName; }
        set { _brandSpriteName = value; }
    }

    public string TextureFeatureName
    {
        get { return _textureFeatureName; }
        set { _textureFeatureName = value; this.RaisePropertyChanged(() => TextureFeatureName); }
    }

    public Color SpriteColor
    {
        get { return _spriteColor; }
        set { _spriteColor = value; }
    }

    public bool IsMutliColor
    {
        get { return _IsMutliColor; }
        set { _IsMutliColor = value; this.RaisePropertyChanged(() => IsMutliColor); }
    }

    public bool UpdateContent
    {
        get { return _updateContent; }
        set { _updateContent = value; this.RaisePropertyChanged(() => UpdateContent); }
    }

    public string FilterNameText
    {
        get { return _FilterNameText; }
        set { _FilterNameText = value; this.RaisePropertyChanged(() => FilterNameText); }
    }
    /// <summary>
    /// Toggles instead of setting, so every call raises a change. The bound value alternates
    /// (false, true, false…), so only the change carries meaning.
    /// </summary>
    public void Update()
    {
        if (UpdateContent)
        {
            UpdateContent = false;
        }
        else
        {
            UpdateContent = true;
        }
    }

    MvxCommand<string> _selectTaskCommand;
    public ICommand SelectTaskCommand
    {
        get
        {
            // The state flips even without a callback. A non-empty command parameter permanently
            // replaces _filterDetail before reporting. For example, a disabled Brand row for id 12
            // with no parameter reports ("12", Brand, true).
            return _selectTaskCommand ?? (_selectTaskCommand = new MvxCommand<string>(
                s =>
                {
                    FilterEnabled = !FilterEnabled;
                    if (_selectedCB != null)
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            _filterDetail = s;
                        }
                        _selectedCB(_filterDetail, Type, _filterEnabled);
                    }
                }));
        }
    }
}
