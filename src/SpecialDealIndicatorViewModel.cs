/*
 * Backs an on-screen indicator for the first active special deal, and shows it only while deals
 * exist. A weak subscription to the deal service's ActiveDealCount reloads that deal's thumbnail
 * and flags whenever the count changes, and Init runs the same handler once at start. A
 * main-thread coroutine refreshes RemainingTime every second while the indicator is shown. Dispose
 * removes that coroutine and invokes the requester's callback.
 */
using System;
using System.Collections;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Threading;
using SellaZo.Services;
using System.ComponentModel;

public class SpecialDealIndicatorViewModel : BaseViewModel
{
  #region [Instance Fields]

  /// <summary>
  /// Handle for the ticking coroutine; Dispose needs it to remove the task from the main-thread
  /// queue.
  /// </summary>
  UIThreadDispatcher.TaskNode tickTimer;

  string _specialDealTexture;
  double _remainingTime;
  bool _isShow;
  bool _isNuxDeal;

  OmgSpecialDeal _currentDeal;
  #endregion

  #region [Instance Properties]
  public string SpecialDealIconTextureName {
    get { return _specialDealTexture; }
    set {
      _specialDealTexture = value;
      RaisePropertyChanged(() => this.SpecialDealIconTextureName);
    }
  }

  public double RemainingTime {
    get { return _remainingTime; }
    set {
      _remainingTime = value;
      RaisePropertyChanged(() => this.RemainingTime);
    }
  }

  public bool IsShow {
    get { return _isShow; }
    set {
      _isShow = value;
      RaisePropertyChanged(() => this.IsShow);
    }
  }

  public bool IsNuxDeal {
    get { return _isNuxDeal; }
    set {
      _isNuxDeal = value;
      RaisePropertyChanged(() => this.IsNuxDeal);
    }
  }

  System.Windows.Input.ICommand _showSpecialDealCommand;
  public System.Windows.Input.ICommand ShowSpecialDealCommand {
    get {
      return _showSpecialDealCommand ?? (_showSpecialDealCommand = new MvxCommand(() => {
        GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
        StateService.Instance.GoToPopupState();
      }));
    }
  }
  #endregion

  #region [Constructor]
  public SpecialDealIndicatorViewModel(UserDataService userDataService) {
    this.UserDataService = userDataService;

    // 1000 ms becomes 1000 * .001 = 1 second between ticks inside the coroutine.
    tickTimer = UIThreadDispatcher.Instance.EnqueueOnMainThread(_updateDealRemainingTime(1000));

    // The subscription is registered as a disposable, so it is released together with this view
    // model.
    this.AddDisposable(GameController.Instance.SpecialDealService.WeakSubscribe(
      () => GameController.Instance.SpecialDealService.ActiveDealCount,
      _onActiveDealsChanged
    ));
  }
  #endregion

  #region [Instance Methods]

  protected override bool DoClose()
  {
    if (GameController.Instance.SpecialDealService != null)
    {
      GameController.Instance.SpecialDealService.UpdateActiveDeals();
    }

    return base.DoClose();
  }

  public void Init() {
    _onActiveDealsChanged();
  }

  protected void _loadTopDeal() {
    // Reads index 0 with no count check; it relies on _onActiveDealsChanged calling it only when
    // ActiveDealCount is above zero.
    _currentDeal = GameController.Instance.SpecialDealService.ActiveDeals[0];
    if(_currentDeal != null) {
      SpecialDealIconTextureName = _currentDeal.SpecialDealInfo.GetThumbnail();
      IsNuxDeal = _currentDeal.SpecialDealId == 1;
    } else {
      SpecialDealIconTextureName = string.Empty;
      IsNuxDeal = false;
    }
    // This refreshes RemainingTime only if IsShow is already true; otherwise the next tick does
    // it.
    _updateTime();

    if (_currentDeal == null) {
      return;
    }
    // Analytics are logged on every load, but the Tenjin event below is sent once per deal id,
    // tracked in a saved list.
    OmgGoogleAnalyticsService.Instance.LogSpecialDealWithLevel("ShowDealIcon", _currentDeal.SpecialDealId, this.UserDataService.UserData.UserLevel);
    if (!GameController.Instance.SpecialDealService.ShowDealIconIdList.Contains(_currentDeal.SpecialDealId)) {
      TenjinService.SendEvent("ShowDealIcon_" + _currentDeal.SpecialDealInfo.Sku);
      GameController.Instance.SpecialDealService.AddShowDealIconId(_currentDeal.SpecialDealId);
      GameController.Instance.SpecialDealService.SaveShowDealIconIdList();
    }
  }

  protected override void Dispose(bool disposing) {

    // Removal happens only when the dispatcher still exists.
    if (tickTimer != null && UIThreadDispatcher.Instantiated) {
      UIThreadDispatcher.Instance.RemoveTaskFromMainThread(tickTimer);
    }

    tickTimer = null;

    // The requester's callback receives null when the indicator is disposed.
    if (RequestedBy != null && RequestedBy.CallBack != null) {
      RequestedBy.CallBack(null);
    }

    base.Dispose(disposing);
  }

  IEnumerator _updateDealRemainingTime(float milliseconds) {
    // The loop never exits by itself; it stops only when Dispose removes the task.
    while (true) {
      _updateTime();
      yield return new ContinueAfterSeconds(milliseconds * .001f);
    }
  }

  private void _updateTime()
  {
    if (_currentDeal != null && IsShow)
    {
      // The value is in seconds and goes negative after the stop time; for example, a stop at
      // 10:00:30 and a current time of 10:00:00 give 30.
      RemainingTime = (_currentDeal.UserSpecialDeal.StopDateTime - GameController.Instance.SpecialDealService.GetCurrentTime()).TotalSeconds;
    }
  }
  #endregion

  #region [Callbacks]
  /// <summary>
  /// The optional parameters let one method serve as the property-change handler and as a direct
  /// call from Init.
  /// </summary>
  void _onActiveDealsChanged(object sender = null, PropertyChangedEventArgs e = null)
  {
    if (GameController.Instance.SpecialDealService.ActiveDealCount > 0) {
      _loadTopDeal();
      IsShow = true;
    } else {
      IsShow = false;
    }
  }

  public void OnCanShowChanged(bool canShow)
  {
    // An outside permission alone cannot show the indicator; at least one active deal is also
    // required.
    IsShow = canShow && GameController.Instance.SpecialDealService.ActiveDealCount > 0;
  }
  #endregion
}
