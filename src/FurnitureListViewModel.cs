/*
 * Shows the player's furniture as a list of FurnitureViewModel items and tracks the furniture
 * screen's mode (Normal, Move, Stock, Build). Init must run after construction. It sets Normal
 * mode and builds the list from FurnitureService.FurnitureList. It then writes a line of timing
 * values to the transaction log and subscribes to collection changes, mode-change messages and the
 * service's CanDoNormalAction. Every mode change is copied into FurnitureService, and Dispose
 * resets the service's mode to None.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using SellaZo.Services;


public class FurnitureListViewModel : BaseViewModel
{
    private FurnitureCollectionViewMode _Mode;

    private FurnitureViewModel _SelectedItem;

    #region Constructors

    public FurnitureListViewModel(UserDataService userDataService)
    {
        UserDataService = userDataService;
    }

    #endregion

    #region Public Properties

    public UserSlot UserSlot { get; private set; }

    public IEnumerable<OmgFurniture> EmptyFurnitures { get; private set; }

    /// <summary>
    /// CanDoNormalAction depends on Mode, so it is raised as well.
    /// </summary>
    public FurnitureCollectionViewMode Mode
    {
        get { return _Mode; }
        private set
        {
            _Mode = value;
            RaisePropertyChanged(() => Mode);
            RaisePropertyChanged(() => CanDoNormalAction);
        }
    }

    public FurnitureViewModel SelectedItem
    {
        get { return _SelectedItem; }
        set
        {
            _SelectedItem = value;
            RaisePropertyChanged(() => SelectedItem);
        }
    }

    public System.Collections.ObjectModel.ObservableCollection<FurnitureViewModel> List { get; private set; }

    #endregion

    #region Public Methods

    public void Init()
    {
        Mode = FurnitureCollectionViewMode.Normal;
        GameController.Instance.FurnitureService.FurnitureCollectionViewMode = Mode;

        // This is a snapshot of the service's list at this moment;
        // OnUserFurnitureCollectionChanged keeps it in step after that.
        List = new System.Collections.ObjectModel.ObservableCollection<FurnitureViewModel>(GameController.Instance.FurnitureService.FurnitureList.Select(x => new FurnitureViewModel(this, x)));

        // Writes the values as one comma-separated line in a fixed order, with "Furniture" as the
        // first field.
        AppDelegate.TimeLog.LogToTransactionFile(string.Join(",",
           new string[] {"Furniture",
               DateTime.Now.ToString(), 
               UnbiasedTime.Instance.Now(false).ToString(), 
               UnbiasedTime.Instance.timeOffset.ToString(),
               EvdaFen.GameTime.Time.ToString(), 
               EvdaFen.GameTime.ElapsedOfflineGameTime.ToString(), 
               EvdaFen.GameTime.CurrentGameTime.ToString(), 
               EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn).ToString(), 
               EvdaFen.GameTime.Calculated.ToString()
           }), true);

        // The weak subscriptions are registered with AddDisposable so they are released when this
        // view model is disposed.
        AddDisposable(GameController.Instance.FurnitureService.FurnitureList.WeakSubscribe(OnUserFurnitureCollectionChanged));

        Subscribe<FurnitureCollectionViewChangeModeMessage>(OnChangeMode);
        AddDisposable(GameController.Instance.FurnitureService.WeakSubscribe(() => GameController.Instance.FurnitureService.CanDoNormalAction, OnCanDoNormalActionChange));
    }

    private void OnCanDoNormalActionChange(object sender, PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(() => CanDoNormalAction);
    }

    public bool CanDoNormalAction
    {
        get
        {
            // True only in Normal or Stock mode and while the service also allows it; for example,
            // Move or Build mode always gives false.
            return (Mode == FurnitureCollectionViewMode.Normal || Mode == FurnitureCollectionViewMode.Stock) && GameController.Instance.FurnitureService.CanDoNormalAction;
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Resets the service's mode before base disposal so the service no longer sees this list's
        // last mode.
        GameController.Instance.FurnitureService.FurnitureCollectionViewMode = FurnitureCollectionViewMode.None;
        base.Dispose(disposing);
    }

    #endregion

    #region Subscription

    private void OnChangeMode(FurnitureCollectionViewChangeModeMessage message)
    {
        // The selection is cleared before the new mode is applied, so only Move and Build end up
        // with a selected item.
        SelectedItem = null;

        UserSlot = message.UserSlot;
        EmptyFurnitures = message.EmptyFurnitures;
        // The old mode is saved first so that going from Build back to Normal removes the
        // placeholders.
        var oldMode = Mode;
        Mode = message.ChangeTo;
        GameController.Instance.FurnitureService.FurnitureCollectionViewMode = Mode;

        switch (Mode)
        {
            case FurnitureCollectionViewMode.Normal:
                if (oldMode == FurnitureCollectionViewMode.Build)
                    GameController.Instance.FurnitureService.RemoveAllPlaceHolder();
                break;
            case FurnitureCollectionViewMode.Move:
                // Picks the first item whose FurnitureNew equals the message's furniture, or null
                // if there is none.
                SelectedItem = List.FirstOrDefault(x => x.FurnitureNew == message.Furniture);
                break;

            case FurnitureCollectionViewMode.Stock:
                break;

            case FurnitureCollectionViewMode.Build:
                SelectedItem = List.FirstOrDefault(x => x.FurnitureNew == message.Furniture);
                break;
        }
    }

    /// <summary>
    /// Runs on the main thread. Added furniture is wrapped in new view models, and each removed
    /// piece drops its matching item; First throws if no item matches. Any other collection action,
    /// such as Replace or Reset, throws NotImplementedException.
    /// </summary>
    protected void OnUserFurnitureCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        InvokeOnMainThread(
            () =>
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        List.AddRange(e.NewItems.Cast<OmgFurniture>().Select(x => new FurnitureViewModel(this, x)));
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        foreach (OmgFurniture userFurniture in e.OldItems)
                        {
                            List.Remove(List.First(x => x.FurnitureNew == userFurniture));
                        }


                        break;
                    default:
                        throw new NotImplementedException(e.Action.ToString());
                }
            });
    }

    #endregion
}
