using Cirrious.MvvmCross.Unity.Platform;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using UIKit;

namespace Cirrious.MvvmCross.Unity.Views.Presenters
{
    /// <summary>
    /// Non-modal work goes to the selected tab's navigation controller, provided the master's root
    /// is a tab bar controller and no modal is showing. Every other case goes to the base
    /// presenter.
    /// </summary>
    public class MvxModalTabBarNavSupportUnityViewPresenter : MvxModalNavSupportUnityViewPresenter
    {
        public MvxModalTabBarNavSupportUnityViewPresenter(IMvxApplicationDelegate applicationDelegate)
            : base(applicationDelegate)
        {
        }

        public UITabBarController CurrentTabBarController
        {
            // Null when neither the root nor the top is a tab bar controller (the game's main menu
            // stands on top of the world's lists). Callers test MasterNavigationController first,
            // because this getter dereferences it.
            get { return MasterNavigationController.RootViewController as UITabBarController ?? MasterNavigationController.TopViewController as UITabBarController; }
        }

        /// <summary>
        /// Modal views, and all views while a modal is open, go to the base presenter. So does a
        /// selected tab that is not a navigation controller.
        /// </summary>
        public override void Show(IMvxUnityView view)
        {
            if (MasterNavigationController != null && CurrentTabBarController != null)
            {
                var navController = CurrentTabBarController.SelectedViewController as UINavigationController;
                if (navController != null)
                {
                    if (!(view is IMvxModalUnityView))
                    {
                        if (CurrentModalViewController == null)
                        {
                            navController.PushViewController(view as UIViewController, true);
                            return;
                        }
                    }
                }
            }

            base.Show(view);
        }

        /// <summary>
        /// The selected tab pops to its root without animation, then the selection is set to -1.
        /// </summary>
        public override void Clear()
        {
            if (MasterNavigationController != null && CurrentTabBarController != null)
            {
                var navController = CurrentTabBarController.SelectedViewController as UINavigationController;
                if (navController != null)
                {
                    if (CurrentModalViewController == null)
                    {
                        navController.PopToRootViewController(false);
                        CurrentTabBarController.SelectedIndex = -1;
                        return;
                    }
                }
            }

            base.Clear();
        }

        /// <summary>
        /// Only the top controller of the selected tab is popped.
        /// </summary>
        public override void ClearTop()
        {
            if (MasterNavigationController != null && CurrentTabBarController != null)
            {
                var navController = CurrentTabBarController.SelectedViewController as UINavigationController;
                if (navController != null)
                {
                    if (CurrentModalViewController == null)
                    {
                        navController.PopViewController(false);
                        return;
                    }
                }
            }

            base.ClearTop();
        }

        /// <summary>
        /// Like Clear, but the tab selection is kept.
        /// </summary>
        public override void ClearStack()
        {
            if (MasterNavigationController != null && CurrentTabBarController != null)
            {
                var navController = CurrentTabBarController.SelectedViewController as UINavigationController;
                if(navController != null)
                {
                    if (CurrentModalViewController == null)
                    {
                        navController.PopToRootViewController(false);
                        return;
                    }
                }
            }

            base.ClearStack();
        }

        /// <summary>
        /// On the tab path this behaves like Clear: pop to root and set the selection to -1.
        /// </summary>
        public override void Close(IMvxViewModel toClose)
        {
            if (MasterNavigationController != null && CurrentTabBarController != null)
            {
                var navController = CurrentTabBarController.SelectedViewController as UINavigationController;
                if (navController != null)
                {
                    if (CurrentModalViewController == null)
                    {
                        navController.PopToRootViewController(false);
                        CurrentTabBarController.SelectedIndex = -1;
                        return;
                    }
                }
            }

            base.Close(toClose);
        }

        /// <summary>
        /// On the tab path the result is taken from the selected tab's visible controller. It
        /// returns null, without asking the base presenter, when no controller is visible or it is
        /// not an IMvxUnityView.
        /// </summary>
        public override IMvxViewModel GetVisibleViewModel()
        {
            if (MasterNavigationController != null && CurrentTabBarController != null)
            {
                var navController = CurrentTabBarController.SelectedViewController as UINavigationController;
                if (navController != null)
                {
                    if (CurrentModalViewController == null)
                    {
                        UIViewController viewController = navController.VisibleViewController;
                        if (viewController == null)
                            return null;

                        var viewToAttachModelTo = viewController as IMvxUnityView;
                        if (viewToAttachModelTo == null)
                            return null;

                        return viewToAttachModelTo.ReflectionGetViewModel();
                    }
                }
            }

            return base.GetVisibleViewModel();
        }

        /// <summary>
        /// Push and pop use the modal-style transitions. Other operations get null.
        /// </summary>
        protected override UINavigationController CreateModalNavigationController()
        {
            var navigationController = UINavigationController.Create();
            navigationController.InitWithNavigationBar();
            navigationController.GetAnimationControllerForOperation = (navgiationController, operation, fromController, toViewController) =>
            {
                if (operation == UINavigationControllerOperation.Push)
                    return new UINavigationControllerPushModalTransitioning();
                if (operation == UINavigationControllerOperation.Pop)
                    return new UINavigationControllerPopModalTransitioning();
                return null;
            };
            return navigationController;
        }
    }
}
