/*
 * Holds one bonus's name and value text and whether it is unlocked. Name and Value notify on every
 * set. Unlocked is a plain field set in the constructor and raises no notification.
 */
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;

public class VIPBonusElementViewModel : BaseViewModel
{
    private string _name;
    private string _value;

    public VIPBonusElementViewModel(string bonusName, string bonusValue, bool unlocked)
    {
        Name = bonusName;
        Value = bonusValue;
        Unlocked = unlocked;
    }
    public bool Unlocked;

    public string Name  
    {
        get { return _name; }

        set
        {
            _name = value;
            RaisePropertyChanged(() => Name);
        }
    }

    public string Value    
    {
        get { return _value; }

        set
        {
            _value = value;
            RaisePropertyChanged(() => Value);
        }
    }
}
