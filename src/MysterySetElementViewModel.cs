/*
 * Holds one mystery set entry for binding: after UserMysterySet is set, OnUserMysteryBoxChanged
 * must be called to look up its MysterySet and derive Thumbnail and IsUnLocked. OnOpenCommand
 * passes UserMysterySet to the callback the owner assigned.
 */
using System.Linq.Expressions;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using SellaZo;
using SellaZo.Models.DB;
using SellaZo.Models;

public class MysterySetElementViewModel : BaseViewModel
{
    UserMysterySet _UserMysterySet;
    MysterySet _MysterySet;
    string _Thumbnail;
    /// <summary>
    /// Plain field, so changes raise no property notification; it stays true until
    /// OnUserMysteryBoxChanged recomputes it.
    /// </summary>
    public bool IsUnLocked = true;

    public MysterySetElementViewModel() : base()
    {

    }

    public System.Action<UserMysterySet> OnSelectedCallback;
    protected ICommand _onSelectCommand;

    public UserMysterySet UserMysterySet
    {
        get { return _UserMysterySet; }
        set
        {
            _UserMysterySet = value;
            RaisePropertyChanged(() => UserMysterySet);
        }
    }

    public MysterySet MysterySet
    {
        get { return _MysterySet; }
        set
        {
            _MysterySet = value;
            RaisePropertyChanged(() => MysterySet);
        }
    }

    public string Thumbnail
    {
        get { return _Thumbnail; }
        set
        {
            _Thumbnail = value;
            RaisePropertyChanged(() => Thumbnail);
        }
    }

    public ICommand OnOpenCommand
    {
        get
        {
            // Created on first access and then cached, so bindings always get the same command
            // instance.
            return _onSelectCommand = _onSelectCommand ?? new MvxCommand(() => OnOpen());
        }
    }
    protected void OnOpen()
    {
        if (OnSelectedCallback != null)
        {
            OnSelectedCallback(UserMysterySet);
        }
    }

    public void OnUserMysteryBoxChanged()
    {
        MysterySet = GameController.Instance.MysteryService.GetMysterySet(UserMysterySet);
        
        // The icon is hidden only when the set unlocks more than ten levels above the user: at
        // level 5, a set unlocking at 16 gets an empty thumbnail, while one at 15 shows its icon.
        Thumbnail = MysterySet.UnlockLevel > UserDataService.UserData.UserLevel + 10 ? string.Empty : MysterySet.FullIconPath;

        IsUnLocked = MysterySet.IsLevelUnlocked(this.UserDataService) || this.UserDataService.UserData.IsCheating;
    }
}
