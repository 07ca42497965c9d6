/*
 * Base cells for an MvvmCross collection view tie messenger subscriptions and other disposables to
 * the cell's lifetime. Subscribe and SubscribeOnMainThread resolve the messenger from the Mvx
 * container and register the action weakly. They then record the returned token in a shared list,
 * which ClearDisposables or Dispose(true) disposes and empties. The generic subclass only retypes
 * ViewModel over the base property.
 */
using System;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;

namespace EvdaFen.MvvmCross.Binding.Unity.Views
{
    public abstract class BaseCollectionViewCell<TViewModel> : BaseCollectionViewCell where TViewModel : class, IMvxViewModel
    {
        protected BaseCollectionViewCell()
		{
		}

        /// <summary>
        /// Casts in both directions, so a view model of another type set through the base property
        /// makes this getter throw InvalidCastException; a null base value comes back as null.
        /// </summary>
        public new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = (IMvxViewModel)value; }
        }
    }

    public abstract class BaseCollectionViewCell : MvxCollectionViewCell
    {
        /// <summary>
        /// Owned by the cell: every entry is disposed when the cell is disposed or cleared, so code
        /// that adds an object should not use it after that point.
        /// </summary>
        private List<IDisposable> _disposables = new List<IDisposable>();

        protected BaseCollectionViewCell()
		{
		}

        #region IDisposable Members
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (IDisposable disposable in _disposables)
                {
                    disposable.Dispose();
                }

                _disposables.Clear();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Disposable Related Methods
        protected void AddDisposable(IDisposable disposable)
        {
            _disposables.Add(disposable);
        }

        /// <summary>
        /// Disposes before removing, so the object is disposed even if it was never added to the
        /// list.
        /// </summary>
        protected void RemoveDisposable(IDisposable disposable)
        {
            disposable.Dispose();
            _disposables.Remove(disposable);
        }

        public void ClearDisposables()
        {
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
            // Resolved from the Mvx IoC container on every access rather than cached in a field.
            get { return Mvx.Resolve<IMvxMessenger>(); }
        }

        public void Publish(MvxMessage message)
        {
            MvxMessenger.Publish(message);
        }

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> action, string tag = null) where TMessage : MvxMessage
        {
            // The weak reference keeps the messenger from holding the action's target alive. The
            // token stored in the list is what ends the subscription when the cell is disposed or
            // cleared.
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
            RemoveDisposable(token);
            token.Dispose();
        }
        #endregion
    }
}
