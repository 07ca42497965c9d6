/*
 * Turns caller-supplied actions for applying, cancelling, rotating and expanding a tile placement
 * into bindable commands. It also holds notifying properties for buy state, total cost and tile
 * name. Each command is built on first read and cached. Rotate and cancel are optional, and
 * ShowRotateButton and ShowCancelButton report whether their actions were supplied.
 */
using System;

public class TileApplierViewModel : BaseViewModel
{
    /// <summary>
    /// A public field that raises no change notification.
    /// </summary>
    public IDecorationElement TileObject;

    private System.Windows.Input.ICommand _applyCommand;
    private Action _apply;

    private System.Windows.Input.ICommand _expandAllCommand;
    private Action _expandAll;

    private System.Windows.Input.ICommand _cancelCommand;
    private Action _cancel;

    private System.Windows.Input.ICommand _rotateCommand;
    private Action _rotate;

    public TileApplierViewModel(IDecorationElement tileObject, Action apply, Action cancel, Action rotate, Action expandAll)
          : base()
    {
        TileObject = tileObject;
        _apply = apply;
        _cancel = cancel;
        _expandAll = expandAll;
        // A null rotate leaves _rotate null, which ShowRotateButton reports as false.
        if (rotate != null)
        {
            _rotate = rotate;
        }

        RaisePropertyChanged(() => ShowRotateButton);
    }

    public System.Windows.Input.ICommand ApplyCommand
    {
        get
        {
            return _applyCommand ??
            (_applyCommand = new Cirrious.MvvmCross.ViewModels.MvxCommand(() =>
              {
                  // The lambda reads _apply when the command runs, not when it is built;
                  // ExpandAllCommand works the same way.
                  _apply();
              })
            );
        }
    }

    public System.Windows.Input.ICommand ExpandAllCommand
    {
        get
        {
            return _expandAllCommand ??
            (_expandAllCommand = new Cirrious.MvvmCross.ViewModels.MvxCommand(() =>
              {
                  _expandAll();
              })
            );
        }
    }

    public System.Windows.Input.ICommand CancelCommand
    {
        get
        {
            // Unlike Apply and ExpandAll, the stored delegate is passed straight to MvxCommand on
            // first read.
            return _cancelCommand ?? (_cancelCommand = new Cirrious.MvvmCross.ViewModels.MvxCommand(_cancel));
        }
    }

    public System.Windows.Input.ICommand RotateCommand
    {
        get
        {
            return _rotateCommand ?? (_rotateCommand = new Cirrious.MvvmCross.ViewModels.MvxCommand(_rotate));
        }
    }

    private bool _UpdateInfo;
    public bool UpdateInfo
    {
        get { return _UpdateInfo; }
        set
        {
            // Notifies on every set, even when the value does not change; the other setters below
            // behave the same.
            _UpdateInfo = value;
            RaisePropertyChanged(() => UpdateInfo);
        }
    }

    public bool ShowRotateButton
    {
        get
        {
            return (_rotate != null);
        }
    }

    public bool ShowCancelButton
    {
        get
        {
            return (_cancel != null);
        }
    }

    private bool _isBuy;
    public bool IsBuy
    {
        get { return _isBuy; }
        set
        {
            _isBuy = value;
            RaisePropertyChanged(() => IsBuy);
        }
    }
    private int _totalCost;
    public int TotalCost
    {
        get { return _totalCost; }
        set
        {
            _totalCost = value;
            RaisePropertyChanged(() => TotalCost);
        }
    }

    private string _tileName;
    public string TileName
    {
        get { return _tileName; }
        set
        {
            _tileName = value;
            RaisePropertyChanged(() => TileName);
        }
    }
}
