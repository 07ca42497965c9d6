/*
 * Ties one adapter to one event source view controller. The constructor subscribes each of the six
 * life cycle events to a matching virtual handler, and every handler here is empty, so a subclass
 * reacts to a stage only by overriding its handler. Subclasses reach the controller through
 * EventSource. No handler is ever unsubscribed, so the controller's events keep the adapter alive
 * for as long as the controller lives.
 */
using System;

namespace Cirrious.CrossCore.Unity.Views
{
    /// <summary>
    /// Listens to an event source view controller; subclasses override the handlers they need.
    /// </summary>
    public class MvxBaseViewControllerAdapter
    {
        private readonly IMvxEventSourceViewController _eventSource;

        public MvxBaseViewControllerAdapter(IMvxEventSourceViewController eventSource)
        {
            // A null source is rejected before any subscription is made, so a constructed adapter
            // always has a source.
            if (eventSource == null)
                throw new ArgumentNullException("eventSource");

            _eventSource = eventSource;
            // Only events raised after construction reach the handlers; a stage the controller
            // already passed is not replayed.
            _eventSource.ViewDidLoadCalled += HandleViewDidLoadCalled;
            _eventSource.ViewWillAppearCalled += HandleViewWillAppearCalled;
            _eventSource.ViewDidAppearCalled += HandleViewDidAppearCalled;
            _eventSource.ViewWillDisappearCalled += HandleViewWillDisappearCalled;
            _eventSource.ViewDidDisappearCalled += HandleViewDidDisappearCalled;
            _eventSource.DisposeCalled += HandleDisposeCalled;
        }

        protected IMvxEventSourceViewController EventSource
        {
            get { return _eventSource; }
        }

        public virtual void HandleViewDidLoadCalled(object sender, EventArgs e)
        {
        }

        public virtual void HandleViewWillAppearCalled(object sender, EventArgs e)
        {
        }

        public virtual void HandleViewDidAppearCalled(object sender, EventArgs e)
        {
        }

        public virtual void HandleViewWillDisappearCalled(object sender, EventArgs e)
        {
        }

        public virtual void HandleViewDidDisappearCalled(object sender, EventArgs e)
        {
        }

        public virtual void HandleDisposeCalled(object sender, EventArgs e)
        {
        }
    }
}
