// Stand-in for MvvmCross's weak subscriptions (Cirrious.CrossCore.WeakSubscription): WeakSubscribe on
// INotifyPropertyChanged (all or one property), INotifyCollectionChanged and ICommand.CanExecuteChanged.
// Disposing the returned subscription detaches it.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using Cirrious.CrossCore;

namespace Cirrious.CrossCore.WeakSubscription
{
    public abstract class MvxWeakEventSubscription<TSource, TEventArgs> : IDisposable
        where TSource : class
        where TEventArgs : EventArgs
    {
        private readonly WeakReference _source;
        private readonly MvxWeakDelegate _handler;
        private bool _subscribed;

        protected MvxWeakEventSubscription(TSource source, Delegate handler)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            _source = new WeakReference(source);
            _handler = new MvxWeakDelegate(handler);
        }

        protected void Subscribe()
        {
            var source = (TSource)_source.Target;
            if (source == null || _subscribed)
                return;
            AddHandler(source);
            _subscribed = true;
        }

        protected abstract void AddHandler(TSource source);
        protected abstract void RemoveHandler(TSource source);

        protected virtual bool ShouldForward(TEventArgs e)
        {
            return true;
        }

        protected void OnSourceEvent(object sender, TEventArgs e)
        {
            if (!ShouldForward(e))
                return;
            if (!_handler.TryInvoke(sender, e))
                Dispose();
        }

        public void Dispose()
        {
            if (!_subscribed)
                return;
            var source = (TSource)_source.Target;
            if (source != null)
                RemoveHandler(source);
            _subscribed = false;
        }
    }

    public class MvxNotifyPropertyChangedEventSubscription : MvxWeakEventSubscription<INotifyPropertyChanged, PropertyChangedEventArgs>
    {
        public MvxNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler)
            : base(source, handler)
        {
            Subscribe();
        }

        protected override void AddHandler(INotifyPropertyChanged source) { source.PropertyChanged += OnPropertyChanged; }
        protected override void RemoveHandler(INotifyPropertyChanged source) { source.PropertyChanged -= OnPropertyChanged; }
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) { OnSourceEvent(sender, e); }
    }

    /// <summary>Forwards changes of one property; an empty or null name (all properties changed) also counts.</summary>
    public class MvxNamedNotifyPropertyChangedEventSubscription<T> : MvxNotifyPropertyChangedEventSubscription
    {
        private readonly string _propertyName;

        public MvxNamedNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, Expression<Func<T>> property, EventHandler<PropertyChangedEventArgs> handler)
            : this(source, MvxPropertyNameExtensions.GetPropertyNameFromExpression(property), handler)
        {
        }

        public MvxNamedNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, string propertyName, EventHandler<PropertyChangedEventArgs> handler)
            : base(source, handler)
        {
            _propertyName = propertyName;
        }

        protected override bool ShouldForward(PropertyChangedEventArgs e)
        {
            return string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _propertyName;
        }
    }

    public class MvxNotifyCollectionChangedEventSubscription : MvxWeakEventSubscription<INotifyCollectionChanged, NotifyCollectionChangedEventArgs>
    {
        public MvxNotifyCollectionChangedEventSubscription(INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> handler)
            : base(source, handler)
        {
            Subscribe();
        }

        protected override void AddHandler(INotifyCollectionChanged source) { source.CollectionChanged += OnCollectionChanged; }
        protected override void RemoveHandler(INotifyCollectionChanged source) { source.CollectionChanged -= OnCollectionChanged; }
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { OnSourceEvent(sender, e); }
    }

    public class MvxCanExecuteChangedEventSubscription : MvxWeakEventSubscription<ICommand, EventArgs>
    {
        public MvxCanExecuteChangedEventSubscription(ICommand source, EventHandler<EventArgs> handler)
            : base(source, handler)
        {
            Subscribe();
        }

        protected override void AddHandler(ICommand source) { source.CanExecuteChanged += OnCanExecuteChanged; }
        protected override void RemoveHandler(ICommand source) { source.CanExecuteChanged -= OnCanExecuteChanged; }
        private void OnCanExecuteChanged(object sender, EventArgs e) { OnSourceEvent(sender, e); }
    }

    public static class MvxWeakSubscriptionExtensionMethods
    {
        public static MvxNotifyPropertyChangedEventSubscription WeakSubscribe(this INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            return new MvxNotifyPropertyChangedEventSubscription(source, eventHandler);
        }

        public static MvxNamedNotifyPropertyChangedEventSubscription<T> WeakSubscribe<T>(this INotifyPropertyChanged source, Expression<Func<T>> property, EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            return new MvxNamedNotifyPropertyChangedEventSubscription<T>(source, property, eventHandler);
        }

        public static MvxNamedNotifyPropertyChangedEventSubscription<T> WeakSubscribe<T>(this INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> eventHandler, Expression<Func<T>> property)
        {
            return new MvxNamedNotifyPropertyChangedEventSubscription<T>(source, property, eventHandler);
        }

        /// <summary>The property named by source => source.Property.</summary>
        public static MvxNamedNotifyPropertyChangedEventSubscription<T> WeakSubscribe<TSource, T>(this TSource source, Expression<Func<TSource, T>> property, EventHandler<PropertyChangedEventArgs> eventHandler)
            where TSource : class, INotifyPropertyChanged
        {
            return new MvxNamedNotifyPropertyChangedEventSubscription<T>(source, MvxPropertyNameExtensions.GetPropertyNameFromExpression(property), eventHandler);
        }

        public static MvxNamedNotifyPropertyChangedEventSubscription<object> WeakSubscribe(this INotifyPropertyChanged source, string property, EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            return new MvxNamedNotifyPropertyChangedEventSubscription<object>(source, property, eventHandler);
        }

        public static MvxNotifyCollectionChangedEventSubscription WeakSubscribe(this INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> eventHandler)
        {
            return new MvxNotifyCollectionChangedEventSubscription(source, eventHandler);
        }

        public static MvxCanExecuteChangedEventSubscription WeakSubscribe(this ICommand source, EventHandler<EventArgs> eventHandler)
        {
            return new MvxCanExecuteChangedEventSubscription(source, eventHandler);
        }
    }
}
