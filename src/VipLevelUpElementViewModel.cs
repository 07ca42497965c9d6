/// <summary>
/// Holds one bonus row of the VIP level-up panel: a display name and an already formatted value,
/// each raising a change notification when set.
/// </summary>
public class VipLevelUpElementViewModel : BaseViewModel
{
    public VipLevelUpElementViewModel(string bonusName,string bonusValue)
    {
        Name = bonusName;
        Value = bonusValue;
    }
    private string _name;
    public string Name
    {
        get { return _name; }
        set
        {
            _name = value;
            RaisePropertyChanged(()=>Name);
        }
    }

    private string _value;
    public string Value
    {
        get { return _value; }
        set
        {
            _value = value;
            RaisePropertyChanged(()=>Value);
        }
    }
}
