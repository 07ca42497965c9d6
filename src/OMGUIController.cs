/*
 * A lazily created singleton that shows and closes UI view models and keeps at most one popup
 * open. A popup shown while another is open is put off until the open one closes. Showing a view
 * model sets its back-link and enables it; closing it disables it, runs and clears its close
 * callback, then notifies it.
 */
using System.Collections.Generic;
using UnityEngine;

public class OMGUIController
{
    static OMGUIController _sInstance;
    public static OMGUIController Instance
    {
        get
        {
            if (_sInstance == null)
            {
                _sInstance = new OMGUIController();
            }
            return _sInstance;
        }
    }

    IUIControllerViewModel CurrentViewModel;
    List<IPopupViewModel> PopupViewList = new List<IPopupViewModel>();

    public void ShowViewModel(IUIControllerViewModel viewModel)
    {
        if (viewModel == null)
        {
            Debug.LogError("view model has to be added IUIControllerViewModel");
            return;
        }

        if (viewModel is IPopupViewModel)
        {
            if (PopupViewList.Count > 0)
            {
                IUIControllerViewModel storeViewModel = viewModel;
                // The new popup is chained onto the open popup's close callback. For example, with
                // A open, showing B and then C attaches both to A; when A closes, B is shown and C
                // is attached to B.
                PopupViewList[0].OnCloseAction += () => { ShowViewModel(storeViewModel); };
                return;
            }

            PopupViewList.Add((viewModel as IPopupViewModel));
        }


        viewModel.LastViewModel = CurrentViewModel;
        viewModel.Enabled = true;
    }

    public void CloseViewModel(IUIControllerViewModel viewModel)
    {
        if (viewModel == CurrentViewModel)
        {
            CurrentViewModel = null;
        }

        if (viewModel is IPopupViewModel)
        {
            PopupViewList.Remove(viewModel as IPopupViewModel);
        }

        if (viewModel.OnCloseAction != null)
        {
            viewModel.Enabled = false;
            // The popup was removed from the list before this callback runs, so a popup it shows
            // finds the list empty.
            viewModel.OnCloseAction();
            // Cleared after running, so a later close does not replay the deferred shows.
            viewModel.OnCloseAction = null;
        }
        else
        {
            viewModel.Enabled = false;
        }


        // Runs last, after the view model is disabled and any callback has run.
        viewModel.OnUIClosed();
    }
}
