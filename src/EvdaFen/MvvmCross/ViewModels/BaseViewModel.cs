/*
 * Base view model that owns a list of disposables and releases them all on Dispose. Subscriptions
 * made through Subscribe and SubscribeOnMainThread are weak and go into that list, so disposing
 * the view model ends them. CloseCommand and UserInteraction are created on first access and
 * cached. The messenger is resolved from the container on every use.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using Cirrious.MvvmCross.ViewModels;

namespace EvdaFen.MvvmCross.ViewModels
{
    /// <summary>
    /// The studio's view model: CloseCommand closes it through DoClose, it owns the disposables
    /// handed to AddDisposable (messenger subscriptions among them) and releases them when disposed.
    /// </summary>
    public abstract class BaseViewModel : MvxViewModel, IDisposable
    {
        /// <summary>
        /// Holds everything ClearDisposables releases; entries leave it only through
        /// RemoveDisposable or ClearDisposables.
        /// </summary>
        private List<IDisposable> _disposables = new List<IDisposable>();
        private ICommand _closeCommand;
        private IMvxUserInteraction _userInteraction;

        protected BaseViewModel()
        {
        }

        public ICommand CloseCommand
        {
            // Built once and cached, so bindings always see the same command instance; the lambda
            // discards the bool that DoClose returns.
            get { return _closeCommand ?? (_closeCommand = new MvxCommand(() => DoClose())); }
        }

        /// <summary>
        /// The alert service, resolved on first use.
        /// </summary>
        protected IMvxUserInteraction UserInteraction
        {
            get { return _userInteraction ?? (_userInteraction = Mvx.Resolve<IMvxUserInteraction>()); }
        }

        /// <summary>
        /// Asks the presenter to close this view model.
        /// </summary>
        protected virtual bool DoClose()
        {
            return Close(this);
        }

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            // Cleanup is already done, so the runtime need not run a finalizer for this object.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Managed disposables are released only on an explicit Dispose; the disposing-false
            // path does nothing here.
            if (disposing)
            {
                ClearDisposables();
            }
        }
        #endregion

        #region Disposable Related Methods
        protected void AddDisposable(IDisposable disposable)
        {
            _disposables.Add(disposable);
        }

        protected void RemoveDisposable(IDisposable disposable)
        {
            // Disposes first and then removes, and disposes even an item that was never added; a
            // null argument throws at the Dispose call.
            disposable.Dispose();
            _disposables.Remove(disposable);
        }

        public void ClearDisposables()
        {
            // Each item is disposed once per call and the list is emptied afterwards, so a second
            // Dispose finds nothing to release. If one item's Dispose throws, the remaining items
            // are not disposed and the list is not cleared.
            foreach (IDisposable disposable in _disposables)
            {
                disposable.Dispose();
            }
            _disposables.Clear();
        }
        #endregion

        #region IMvxMessenger Related Methods
        protected IMvxMessenger MvxMessenger
        {
            // Resolved on each access rather than cached.
            get { return Mvx.Resolve<IMvxMessenger>(); }
        }

        public void Publish(MvxMessage message)
        {
            MvxMessenger.Publish(message);
        }

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> action, string tag = null) where TMessage : MvxMessage
        {
            // With a weak reference the messenger does not keep the handler alive; the token keeps
            // the subscription, and the token is held in the disposables list until Unsubscribe or
            // Dispose.
            MvxSubscriptionToken subscriptionToken = MvxMessenger.Subscribe<TMessage>(action, MvxReference.Weak, tag);
            AddDisposable(subscriptionToken);
            return subscriptionToken;
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> action, string tag = null) where TMessage : MvxMessage
        {
            MvxSubscriptionToken subscriptionToken = MvxMessenger.SubscribeOnMainThread<TMessage>(action, MvxReference.Weak, tag);
            AddDisposable(subscriptionToken);
            return subscriptionToken;
        }

        public void Unsubscribe(MvxSubscriptionToken token)
        {
            // Disposing the token ends the subscription, and the token is then dropped from the
            // list.
            RemoveDisposable(token);
        }
        #endregion
    }
}
