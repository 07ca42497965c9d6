/*
 * Wraps one level config for a list row. The select command passes the config to the click action
 * when the level is unlocked; otherwise it queues, on the main thread, setting
 * GotoHighestUnlocked, which raises a notification. The lock-alert command shows an alert naming
 * the level. Scroll raises an OnScroll notification on each call.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Threading;
using SellaZo.Models.DB;

public class VIPLevelElementViewModel : BaseViewModel
{
    public VIPLevelConfig VIPLevelConfig;

    /// <summary>
    /// Defaults to a no-op, but the constructor overwrites it with the argument, which may be null;
    /// DoSelect checks for that.
    /// </summary>
    public Action<VIPLevelConfig> OnClickAction = config => { };

    private bool _GotoHighestUnlocked;
    private bool _onScroll;

    public VIPLevelElementViewModel(VIPLevelConfig vipLevelConfig, Action<VIPLevelConfig> onClickAction)
          : base()
    {
        VIPLevelConfig = vipLevelConfig;
        OnClickAction = onClickAction;
    }

    public bool GotoHighestUnlocked
    {
        get { return _GotoHighestUnlocked; }

        set
        {
            _GotoHighestUnlocked = value;
            RaisePropertyChanged(() => GotoHighestUnlocked);
        }
    }

    public System.Windows.Input.ICommand SelectCommand
    {
        // A new command object is created on every read, unlike the cached commands elsewhere; the
        // same holds for LockAlertCommand.
        get { return new MvxCommand(DoSelect); }
    }

    public System.Windows.Input.ICommand LockAlertCommand
    {
        get { return new MvxCommand(DoLockAlert); }
    }

    public bool OnScroll
    {
        get { return _onScroll; }
        set
        {
            // The setter ignores the value and stores true. After the first Scroll call, !true
            // passes false and true is stored again, so OnScroll stays true and each call only
            // re-raises the notification.
            _onScroll = true;
            RaisePropertyChanged(() => OnScroll);
        }
    }

    private void DoSelect()
    {
        if (!VIPLevelConfig.Unlocked)
        {
            // Queued through the dispatcher so that the setter and its notification run on the
            // main thread.
            UIThreadDispatcher.Instance.EnqueueOnMainThread(() => GotoHighestUnlocked = true);
        }
        else
        {
            if (OnClickAction != null)
            {
                OnClickAction(VIPLevelConfig);
            }
        }
    }

    public void Scroll()
    {
        OnScroll = !OnScroll;
    }


    private void DoLockAlert()
    {
        this.ShowAlert(AlertFactory.CreateVIPLockedAlert(VIPLevelConfig.DisplayName));
    }
}
