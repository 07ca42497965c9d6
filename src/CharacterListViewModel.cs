/*
 * Mirrors the character service's character list into an observable list of per-character view
 * models, and exposes a selection, a mode and a combined CanDoNormalAction flag for binding. Init
 * must run before anything reads List: it sets Normal mode, wraps the current characters, then
 * weak-subscribes to the service collection and to two service properties. Collection events are
 * replayed onto List on the main thread. CanDoNormalAction is computed on each read, and a change
 * notification for it is raised whenever Mode or either watched service property changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using SellaZo.Services;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.CrossCore;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Services;

public class CharacterListViewModel : BaseViewModel
{
    public CharacterListViewModel(UserDataService userDataService)
    {
        this.UserDataService = userDataService;
    }

    /// <summary>
    /// Stays null until Init runs; afterwards it holds one CharacterViewModel per OmgCharacter,
    /// each created with this view model as its first argument.
    /// </summary>
    public ObservableCollection<CharacterViewModel> List { get; private set; }

    private CharacterViewModel _SelectedItem;
    public CharacterViewModel SelectedItem
    {
        get { return _SelectedItem; }
        set
        {
            _SelectedItem = value;
            RaisePropertyChanged(() => SelectedItem);
        }
    }

    private CharacterViewModel _SelectedCharacter;
    public CharacterViewModel SelectedCharacter
    {
        get { return _SelectedCharacter; }
        set
        {
            _SelectedCharacter = value;
            RaisePropertyChanged(() => SelectedCharacter);
        }
    }

    private CharacterCollectionViewMode _Mode;
    public CharacterCollectionViewMode Mode
    {
        get { return _Mode; }
        // The setter is private, so Mode changes only inside this class; CanDoNormalAction is
        // notified too because its getter reads Mode.
        private set
        {
            _Mode = value;
            RaisePropertyChanged(() => Mode);
            RaisePropertyChanged(() => CanDoNormalAction);
        }
    }

    public void Init()
    {
        Mode = CharacterCollectionViewMode.Normal;

        // Only the characters present at this point are wrapped here; later additions and removals
        // arrive through the collection subscription below.
        List = new ObservableCollection<CharacterViewModel>(GameController.Instance.CharacterService.CharacterList.Select(x => new CharacterViewModel(this, x)));

        // Weak subscriptions reference their handler only weakly, so the service does not keep
        // this view model alive; the returned tokens are registered through AddDisposable.
        AddDisposable(GameController.Instance.CharacterService.CharacterList.WeakSubscribe(OnUserCharacterCollectionChanged));
        // Both property watchers share one handler because CanDoNormalAction depends on values
        // from both services.
        AddDisposable(GameController.Instance.CharacterService.WeakSubscribe(() => GameController.Instance.CharacterService.CanDoNormalAction, OnCanDoNormalActionChange));
        AddDisposable(GameController.Instance.FurnitureService.WeakSubscribe(() => GameController.Instance.FurnitureService.FurnitureCollectionViewMode, OnCanDoNormalActionChange));

        Subscribe<ChangeStateMessage>(OnChangeState);
    }

    protected void OnUserCharacterCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // The change is applied inside InvokeOnMainThread, so List is edited on the main thread
        // where bound views read it.
        InvokeOnMainThread(() =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        List.AddRange(e.NewItems.Cast<OmgCharacter>().Select(x => new CharacterViewModel(this, x)));
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Each removed character is matched to its wrapper through the Character
                        // property, and that wrapper is removed from List.
                        foreach (OmgCharacter userCharacter in e.OldItems)
                            List.Remove(List.First(x => x.Character == userCharacter));
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // Removing from the end empties List one item at a time; Reset carries no
                        // new items, so List is left empty.
                        for (int i = List.Count - 1; i >= 0; i--)
                            List.RemoveAt(i);
                        break;
                    default:
                        // Replace and Move actions reach this branch and throw inside the
                        // main-thread callback.
                        throw new NotImplementedException(e.Action.ToString());
                }
            });
    }

    private void OnChangeState(ChangeStateMessage message)
    {
        var state = message.Param.State;
        switch (state)
        {
            // Only Decorate clears SelectedItem; every other state leaves the selection as it is.
            case MainState.Decorate:
                SelectedItem = null;
                break;
        }
    }

    private void OnCanDoNormalActionChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(() => CanDoNormalAction);
    }

    public bool CanDoNormalAction
    {
        get
        {
            // For example, with furniture mode Stock, this Mode Normal and the character service
            // allowing normal actions the result is true, but any Mode other than Normal makes it
            // false whatever the services report.
            return (GameController.Instance.FurnitureService.FurnitureCollectionViewMode == FurnitureCollectionViewMode.Normal || GameController.Instance.FurnitureService.FurnitureCollectionViewMode == FurnitureCollectionViewMode.Stock)
                    && Mode == CharacterCollectionViewMode.Normal && GameController.Instance.CharacterService.CanDoNormalAction;
        }
    }

    private void OnChangeMode(CharacterCollectionViewChangeModeMessage message)
    {
        // Cleared first, so Normal mode, or a character missing from List, leaves no selection;
        // Move, Assist and Advice look up the message's character in List and get null when it is
        // absent.
        SelectedCharacter = null;
        Mode = message.ChangeTo;
        switch (Mode)
        {
            case CharacterCollectionViewMode.Normal:
                break;
            case CharacterCollectionViewMode.Move:
                SelectedCharacter = List.FirstOrDefault(x => x.Character == message.Character);
                break;
            case CharacterCollectionViewMode.Assist:
                SelectedCharacter = List.FirstOrDefault(x => x.Character == message.Character);
                break;
            case CharacterCollectionViewMode.Advice:
                SelectedCharacter = List.FirstOrDefault(x => x.Character == message.Character);
                break;
            default:
                break;
        }
    }
}
