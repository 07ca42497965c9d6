/*
 * Turns a tab bar controller's life cycle calls into events. Each override first lets the base
 * call act and then raises its event through Raise, with this controller as sender, so a listener
 * such as an adapter sees the state that stage has left. Dispose is the one override with the
 * opposite order.
 */
using System;
using UIKit;

namespace Cirrious.CrossCore.Unity.Views
{
    /// <summary>
    /// Tab bar controller raising an event after each life cycle call.
    /// </summary>
    public class MvxEventSourceTabBarController
        : UITabBarController
          , IMvxEventSourceViewController
    {
        public event EventHandler ViewDidLoadCalled;
        public event EventHandler ViewWillAppearCalled;
        public event EventHandler ViewDidAppearCalled;
        public event EventHandler ViewWillDisappearCalled;
        public event EventHandler ViewDidDisappearCalled;
        public event EventHandler DisposeCalled;

        protected override void ViewDidLoad()
        {
            base.ViewDidLoad();
            Raise(ViewDidLoadCalled);
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            Raise(ViewWillAppearCalled);
        }

        public override void ViewDidAppear(bool animated)
        {
            base.ViewDidAppear(animated);
            Raise(ViewDidAppearCalled);
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
            Raise(ViewWillDisappearCalled);
        }

        public override void ViewDidDisappear(bool animated)
        {
            base.ViewDidDisappear(animated);
            Raise(ViewDidDisappearCalled);
        }

        /// <summary>
        /// DisposeCalled fires before base.Dispose runs, so listeners can still clear bindings on
        /// the controller. A finalizer call (disposing false) raises nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Raise(DisposeCalled);
            base.Dispose(disposing);
        }

        /// <summary>
        /// The event's delegate is passed in as a value; null means the event has no subscriber and
        /// nothing is raised.
        /// </summary>
        void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
