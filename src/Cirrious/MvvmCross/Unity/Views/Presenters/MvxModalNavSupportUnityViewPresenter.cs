using System.Linq;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Unity.Platform;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using UIKit;
using UnityEngine;

namespace Cirrious.MvvmCross.Unity.Views.Presenters
{
    /// <summary>
    /// Creates the view of each requested view model and shows it: the first view becomes the
    /// root of the master navigation controller, later views are pushed on it. Modal views, and
    /// every view while a modal is open, go on one modal navigation controller above the master.
    /// Closing a view model pops its view; closing the last modal removes the modal layer.
    /// </summary>
    public class MvxModalNavSupportUnityViewPresenter : MvxBaseUnityViewPresenter
    {
        private readonly IMvxApplicationDelegate _applicationDelegate;

        public MvxModalNavSupportUnityViewPresenter(IMvxApplicationDelegate applicationDelegate)
        {
            _applicationDelegate = applicationDelegate;
        }

        protected IMvxApplicationDelegate ApplicationDelegate
        {
            get { return _applicationDelegate; }
        }

        public UINavigationController MasterNavigationController { get; protected set; }

        public UINavigationController CurrentModalViewController { get; protected set; }

        public override void Show(MvxViewModelRequest request)
        {
            var view = Mvx.Resolve<IMvxUnityViewCreator>().CreateView(request);
            Show(view);
        }

        public virtual void Show(IMvxUnityView view)
        {
            var viewController = view as UIViewController;
            if (viewController == null)
                throw new MvxException("Passed in IMvxUnityView is not a UIViewController");

            if (view is IMvxModalUnityView || CurrentModalViewController != null)
            {
                PresentModalViewController(viewController, true);
                return;
            }

            if (MasterNavigationController == null)
            {
                MasterNavigationController = CreateNavigationController(viewController);
                return;
            }

            MasterNavigationController.PushViewController(viewController, true);
        }

        public override void ChangePresentation(MvxPresentationHint hint)
        {
            var closeHint = hint as MvxClosePresentationHint;
            if (closeHint != null)
            {
                Close(closeHint.ViewModelToClose);
                return;
            }

            base.ChangePresentation(hint);
        }

        public override bool PresentModalViewController(UIViewController viewController, bool animated)
        {
            if (CurrentModalViewController == null)
                CurrentModalViewController = CreateModalNavigationController();
            CurrentModalViewController.PushViewController(viewController, animated);
            return true;
        }

        public override void NativeModalViewControllerDisappearedOnItsOwn()
        {
            CurrentModalViewController = null;
        }

        /// <summary>
        /// The top of the modal layer when one is open, else of the master, is popped; one lower in
        /// the master is taken out of it; a selected tab's view leaves its tab; any other is left
        /// alone with a warning.
        /// </summary>
        public virtual void Close(IMvxViewModel toClose)
        {
            if (CurrentModalViewController != null)
            {
                var top = CurrentModalViewController.TopViewController;
                if (ViewModelOf(top) == toClose)
                {
                    if (CurrentModalViewController.ViewControllers.Count > 1)
                        CurrentModalViewController.PopViewController(true);
                    else
                        CloseModalViewController();
                    return;
                }
            }

            if (MasterNavigationController != null && ViewModelOf(MasterNavigationController.TopViewController) == toClose)
            {
                MasterNavigationController.PopViewController(true);
                return;
            }

            // One under the top (the start view under the world's lists that it showed) leaves the stack with its view.
            var below = MasterNavigationController == null ? null : MasterNavigationController.ViewControllers.Find(vc => ViewModelOf(vc) == toClose);
            if (below != null)
            {
                MasterNavigationController.ViewControllers.Remove(below);
                below.RemoveFromParentViewController();
                Object.Destroy(below.gameObject);
                return;
            }

            // A tab's view (the main menu's order, decorate, dress-up screens) closes as the tab
            // presenter closes it when the tab bar is the master's root: its tab goes back to its
            // root and the tab bar shows none.
            if (MasterNavigationController != null)
            {
                foreach (var tabBar in MasterNavigationController.ViewControllers.OfType<UITabBarController>())
                {
                    var tab = tabBar.SelectedViewController as UINavigationController;
                    if (tab != null && tab.ViewControllers.Exists(tabView => ViewModelOf(tabView) == toClose))
                    {
                        tab.PopToRootViewController(false);
                        tabBar.SelectedIndex = -1;
                        return;
                    }
                }
            }

            MvxTrace.Warning("Don't know how to close this viewmodel - topmost view does not present this viewmodel");
        }

        /// <summary>
        /// Removes the whole modal layer with its views.
        /// </summary>
        public virtual void CloseModalViewController()
        {
            var modal = CurrentModalViewController;
            if (modal == null)
                return;
            CurrentModalViewController = null;
            foreach (var viewController in modal.ViewControllers)
            {
                if (viewController != null)
                    Object.Destroy(viewController.gameObject);
            }
            Object.Destroy(modal.gameObject);
        }

        /// <summary>
        /// Closes the modal layer and pops the master to its root.
        /// </summary>
        public virtual void Clear()
        {
            CloseModalViewController();
            if (MasterNavigationController != null)
                MasterNavigationController.PopToRootViewController(false);
        }

        /// <summary>
        /// Removes the top view, of the modal layer when one is open, else of the master.
        /// </summary>
        public virtual void ClearTop()
        {
            if (CurrentModalViewController != null)
            {
                if (CurrentModalViewController.ViewControllers.Count > 1)
                    CurrentModalViewController.PopViewController(false);
                else
                    CloseModalViewController();
                return;
            }

            if (MasterNavigationController != null)
                MasterNavigationController.PopViewController(false);
        }

        public virtual void ClearStack()
        {
            if (MasterNavigationController != null)
                MasterNavigationController.PopToRootViewController(false);
        }

        public override IMvxViewModel GetVisibleViewModel()
        {
            if (CurrentModalViewController != null)
                return ViewModelOf(CurrentModalViewController.VisibleViewController);
            if (MasterNavigationController != null)
                return ViewModelOf(MasterNavigationController.VisibleViewController);
            return null;
        }

        protected virtual UINavigationController CreateNavigationController(UIViewController viewController)
        {
            return UINavigationController.Create().InitWithRootViewController(viewController);
        }

        protected virtual UINavigationController CreateModalNavigationController()
        {
            return UINavigationController.Create().InitWithNavigationBar();
        }

        private static IMvxViewModel ViewModelOf(UIViewController viewController)
        {
            var view = viewController as IMvxUnityView;
            return view == null ? null : view.ViewModel;
        }
    }
}
