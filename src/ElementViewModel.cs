using System;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;

/// <summary>
/// Base class for the dressup items.
/// </summary>
public class ElementViewModel : BaseViewModel
{
    #region Members

    /// <summary>
    /// Keeps track of how many actions are currently playing
    /// </summary>
    private static int _ACTION_COUNT = 0;

    /// <summary>
    /// Is for whether or not the sprite should appear locked.
    /// </summary>
    private bool _isLocked;

    /// <summary>
    /// Is for whether or not the cell is selected.
    /// </summary>
    private bool _isSelected;

    /// <summary>
    /// What sprite to use
    /// </summary>
    protected string _spriteName = "none";
    /// <summary>
    /// Set instead of _spriteName when the constructor gets a path containing "images/".
    /// </summary>
    protected string _TextureName;

    /// <summary>
    /// What text to appear inside of the cell.
    /// </summary>
    protected string _displayText = string.Empty;

    /// <summary>
    /// Allows thelockText to be changed.
    /// </summary>
    protected string _lockText;

    protected Action<int> OnSelectedCallback;
    #endregion

    #region Contructor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="onSelectedCallback"></param>
    /// <param name="spriteName"></param>
    public ElementViewModel(int index, Action<int> onSelectedCallback, string spriteName, string displayText = null, bool isLocked = false)
    {
        this.UserDataService = Mvx.Resolve<UserDataService>();

        Index = index;

        OnSelectedCallback = onSelectedCallback;

        // Any name containing "images/", in any case, is treated as a texture path, so SpriteName
        // stays "none". Otherwise it is treated as an atlas sprite name.
        if (spriteName.ToLower().Contains("images/"))
        {
            TextureName = spriteName;
        }
        else
        {
            _spriteName = spriteName;
        }
        
        IsLocked = isLocked;

        // The backing field is written directly, so no change notification is raised during
        // construction.
        _displayText = displayText;
    }
    #endregion

    #region Properties

    /// <summary>
    /// Holds the Amount of Actions are currently being executed.
    /// </summary>
    public int ActionCount { get { return _ACTION_COUNT; } }

    /// <summary>
    /// For binding and showing if it's locked.
    /// </summary>
    public bool IsLocked
    {
        get { return _isLocked; }
        set { _isLocked = value; this.RaisePropertyChanged(() => IsLocked); }
    }

    /// <summary>
    /// For binding to sprite selected visibility.
    /// </summary>
    public bool IsSelected
    {
        get { return _isSelected; }
        set { _isSelected = value; this.RaisePropertyChanged(() => IsSelected); }
    }

    /// <summary>
    /// Index / position within the list.
    /// </summary>
    public int Index { get; protected set; }

    /// <summary>
    /// Name of the sprite to be displayed.
    /// </summary>
    public string SpriteName
    {
        get { return _spriteName; }
        set { _spriteName = value; this.RaisePropertyChanged(() => SpriteName); }
    }

    public string TextureName
    {
        get { return _TextureName; }
        set { _TextureName = value; this.RaisePropertyChanged(() => TextureName); }
    }

    /// <summary>
    /// Text to displayed inside of the cell.
    /// </summary>
    public string DisplayText
    {
        get { return _displayText; }
        set { _displayText = value; this.RaisePropertyChanged(() => DisplayText); }
    }

    /// <summary>
    /// Text to be displayed when the cell is locked.
    /// </summary>
    public string LockText
    {
        get { return _lockText; }
        set { _lockText = value; this.RaisePropertyChanged(() => LockText); }
    }
    #endregion

    #region Methods

    protected ICommand _ActionFinishCommand;
    /// <summary>
    /// Command that stops a click and hold animation
    /// </summary>
    public ICommand ActionFinishCommand
    {
        get
        {
            return _ActionFinishCommand ?? (_ActionFinishCommand = new MvxCommand(
                () =>
                {
                    // The count is clamped at zero, so a finish without a matching start cannot
                    // make it negative.
                    if (_ACTION_COUNT > 0)
                    {
                        _ACTION_COUNT--;
                    }
                }));
        }
    }

    protected ICommand _ActionStartCommand;
    /// <summary>
    /// Command that starts a click and hold Animation
    /// </summary>
    public ICommand ActionStartCommand
    {
        get
        {
            return _ActionStartCommand ?? (_ActionStartCommand = new MvxCommand(
                () =>
                {
                    _ACTION_COUNT++;
                }));
        }
    }

    protected ICommand _onSelectCommand;
    /// <summary>
    /// Command for selecting / equipping the cell.
    /// </summary>
    public ICommand OnSelectCommand
    {
        get
        {
            return _onSelectCommand ?? (_onSelectCommand = new MvxCommand(
                () =>
                {
                    OnSelect();
                }));
        }
    }

    protected void OnSelect()
    {
        // With no callback, selecting does nothing and OnSelected stays unset.
        if (OnSelectedCallback != null)
        {
            OnSelected = true;

            // The callback receives only this cell's Index, so the list owner must map the index
            // back to its item.
            OnSelectedCallback(Index);
        }
    }

    private bool _onSelected;
    public bool OnSelected
    {
        get { return _onSelected; }
        set
        {
            // The setter always stores true whatever is passed in, so each assignment only raises
            // a change notification that views can react to.
            _onSelected = true;
            this.RaisePropertyChanged(() => OnSelected);
        }
    }

    private bool _changedColor;
    public bool ChangedColor
    {
        get { return _changedColor; }
        set
        {
            // As with OnSelected, the stored value is always true; assigning it just raises a
            // notification.
            _changedColor = true;
            this.RaisePropertyChanged(() => ChangedColor);
        }
    }

    private Color _color;
    public Color Color
    {
        get { return _color; }
        set 
        {
            _color = value;
            this.RaisePropertyChanged(() => Color);
        }
    }

    public void ChangeColor(Color color)
    {
        // Color is set first so that listeners reacting to ChangedColor read the new colour.
        Color = color;
        ChangedColor = true;
    }

    private bool _onScroll;
    public bool OnScroll
    {
        get { return _onScroll; }
        set
        {
            // Always stores true. Scroll only serves to raise a change notification.
            _onScroll = true;
            this.RaisePropertyChanged(() => OnScroll);
        }
    }

    public void Scroll()
    {
        OnScroll = !OnScroll;
    }
    #endregion
}
