using SellaZo.Services;

/// <summary>
/// View model for element that display profile status (ex. status list), base status is <see cref="BaseProfileStatus"/>
/// </summary>
public class ProfileStatusElementViewModel : BaseViewModel
{
    private BaseProfileStatus _ProfileStatus;
    private bool _Removed = false;

    /// <summary>
    /// Defaults to an empty lambda so callers can invoke it without a null check.
    /// </summary>
    public System.Action OnCreatedAction = () => {};

    public ProfileStatusElementViewModel()
    {
    }

    #region DataBinding Properties
    public BaseProfileStatus ProfileStatus
    {
        get
        {
            return _ProfileStatus;
        }
        set
        {
            _ProfileStatus = value;
            RaisePropertyChanged(() => ProfileStatus);
        }
    }

    /// <summary>
    /// Setting this only raises a change notification; the element is not taken out of any list
    /// here.
    /// </summary>
    public bool Removed
    {
        get
        {
            return _Removed;
        }
        set
        {
            _Removed = value;
            RaisePropertyChanged(() => Removed);
        }
    }
    #endregion
}
