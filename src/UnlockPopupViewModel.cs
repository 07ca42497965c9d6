/*
 * A popup that Init fills from a Parameters object with a name, thumbnail, sprite name and
 * description. The description is either passed in or built from the order and wear flags. Every
 * setter notifies on each set. Disposal calls the requester's callback with null before base
 * disposal.
 */
using Cirrious.MvvmCross.ViewModels;

public class UnlockPopupViewModel : BaseViewModel
{
    public UnlockPopupViewModel(UserDataService userDataService)
          : base()
    {
        this.UserDataService = userDataService;
    }

    private string _itemName;
    public string ItemName
    {
        get { return _itemName; }
        set
        {
            _itemName = value;
            RaisePropertyChanged(() => ItemName);
        }
    }

    private string _unlockDescription;
    public string UnlockDescription
    {
        get { return _unlockDescription; }
        set
        {
            _unlockDescription = value;
            RaisePropertyChanged(() => UnlockDescription);
        }
    }

    private string _thumbnail;
    public string Thumbnail
    {
        get { return _thumbnail; }
        set
        {
            _thumbnail = value;
            RaisePropertyChanged(() => Thumbnail);
        }
    }

    private bool _iconBgEnabled;
    public bool IconBgEnabled
    {
        get { return _iconBgEnabled; }
        set
        {
            _iconBgEnabled = value;
            RaisePropertyChanged(() => IconBgEnabled);
        }
    }

    private string _spriteName;
    public string SpriteName
    {
        get { return _spriteName; }
        set
        {
            _spriteName = value;
            RaisePropertyChanged(() => SpriteName);
        }
    }

    private bool _updateContent;
    public bool UpdateContent
    {
        get { return _updateContent; }
        set
        {
            _updateContent = value;
            RaisePropertyChanged(() => UpdateContent);
        }
    }

    /// <summary>
    /// Resets IconBgEnabled first, so an earlier occasion thumbnail does not carry over into a
    /// later Init call.
    /// </summary>
    public void Init(Parameters parameters)
    {
        IconBgEnabled = false;
        ItemName = parameters.Name;
        Thumbnail = parameters.Thumbnail;
        SpriteName = parameters.SpriteName;
        UpdateContent = true;
        // An explicit Description wins. Otherwise both flags give "ordered and worn", order alone
        // gives "ordered", and anything else gives "worn". For example, a null Description with
        // both flags false still gives "Can be now worn."
        if (parameters.Description != null)
        {
            UnlockDescription = parameters.Description;
        }
        else if (parameters.CanOrderItem && parameters.CanWearItem)
        {
            UnlockDescription = "Can be now ordered and worn.";
        }
        else if (parameters.CanOrderItem)
        {
            UnlockDescription = "Can be now ordered.";
        }
        else
        {
            UnlockDescription = "Can be now worn.";
        }

        // Uses the same "Occasions" substring test as task rows to turn on the icon background.
        if (Thumbnail != null && Thumbnail.Contains("Occasions"))
        {
            IconBgEnabled = true;
        }
    }

    protected override bool DoClose()
    {
        return Close(this);
    }

    protected override void Dispose(bool disposing)
    {
        // Runs only when a requester with a callback exists, and it passes null. It runs before
        // base.Dispose, while RequestedBy is still in place.
        if (RequestedBy != null && RequestedBy.CallBack != null)
        {
            RequestedBy.CallBack(null);
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Settable input for Init; a null Description selects the built text.
    /// </summary>
    public class Parameters
    {
        public string Name { get; set; }
        public string Thumbnail { get; set; }
        public string SpriteName { get; set; }
        public bool CanOrderItem { get; set; }
        public bool CanWearItem { get; set; }
        public string Description { get; set; }
    }
}
