// Stand-in for MvvmCross's Messenger plugin (Cirrious.MvvmCross.Plugins.Messenger): messages published to
// the subscribers of their type, on the publishing thread, the main thread or the thread pool.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            if (sender == null)
                throw new ArgumentNullException("sender");
            Sender = sender;
        }

        public object Sender { get; private set; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    /// <summary>
    /// Ends its subscription when disposed. For a weak subscription it is the token that keeps the
    /// action alive, so the subscriber must hold on to it.
    /// </summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _disposeMe;
        private readonly object _dependentObject;

        public MvxSubscriptionToken(Guid id, Action disposeMe, object dependentObject)
        {
            Id = id;
            _disposeMe = disposeMe;
            _dependentObject = dependentObject;
        }

        public Guid Id { get; private set; }

        public void Dispose()
        {
            _disposeMe();
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
        void Publish(MvxMessage message);
        bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : MvxMainThreadDispatchingObject, IMvxMessenger
    {
        private enum Delivery { Immediate, MainThread, ThreadPool }

        private class Subscription
        {
            public Guid Id;
            public Type MessageType;
            public string Tag;
            public Delivery Delivery;
            public Delegate Strong;
            public WeakReference Weak;
            public Action<Delegate, MvxMessage> Invoke;

            public Delegate Action
            {
                get { return Strong ?? (Delegate)Weak.Target; }
            }
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, tag, Delivery.Immediate);
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, tag, Delivery.MainThread);
        }

        public MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, tag, Delivery.ThreadPool);
        }

        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> deliveryAction, MvxReference reference, string tag, Delivery delivery)
        {
            if (deliveryAction == null)
                throw new ArgumentNullException("deliveryAction");
            var subscription = new Subscription
            {
                Id = Guid.NewGuid(),
                MessageType = typeof(TMessage),
                Tag = tag,
                Delivery = delivery,
                Strong = reference == MvxReference.Strong ? deliveryAction : null,
                Weak = reference == MvxReference.Weak ? new WeakReference(deliveryAction) : null,
                Invoke = (action, message) => ((Action<TMessage>)action)((TMessage)(object)message)
            };
            // Adding or removing a subscription in this stub publishes nothing, unlike MvvmCross's
            // messenger hub, which publishes an MvxSubscriberChangeMessage whenever the subscriber
            // count for a message type changes.
            lock (_subscriptions) _subscriptions.Add(subscription);
            return new MvxSubscriptionToken(subscription.Id, () => Remove(subscription.Id), deliveryAction);
        }

        private void Remove(Guid id)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Id == id);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage
        {
            Remove(token.Id);
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            Publish((MvxMessage)message);
        }

        /// <summary>Delivered to the subscribers of the message's own type; dead weak subscriptions are dropped.</summary>
        public void Publish(MvxMessage message)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            var messageType = message.GetType();
            List<Subscription> targets;
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Action == null);
                targets = _subscriptions.Where(s => s.MessageType == messageType).ToList();
            }
            foreach (var subscription in targets)
            {
                var action = subscription.Action;
                if (action == null)
                    continue;
                var invoke = subscription.Invoke;
                Action deliver = () => invoke(action, message);
                switch (subscription.Delivery)
                {
                    case Delivery.MainThread:
                        InvokeOnMainThread(deliver);
                        break;
                    case Delivery.ThreadPool:
                        ThreadPool.QueueUserWorkItem(_ => deliver());
                        break;
                    default:
                        deliver();
                        break;
                }
            }
        }

        public bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage
        {
            lock (_subscriptions) return _subscriptions.Any(s => s.MessageType == typeof(TMessage) && s.Action != null);
        }
    }

    /// <summary>Registers the messenger as a lazily built singleton.</summary>
    public class PluginLoader : IMvxPluginLoader
    {
        public void EnsureLoaded()
        {
            Mvx.LazyConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub>();
        }
    }
}
