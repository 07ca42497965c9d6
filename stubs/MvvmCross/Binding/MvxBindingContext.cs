// Stand-in for MvvmCross's binding context (Cirrious.MvvmCross.Binding.BindingContext): a view's data
// context, the bindings made on it, and the actions delayed until the data context arrives.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Cirrious.MvvmCross.Binding.Bindings;

namespace Cirrious.MvvmCross.Binding.BindingContext
{
    public interface IMvxDataConsumer
    {
        object DataContext { get; set; }
    }

    public interface IMvxBindingContext : IMvxDataConsumer
    {
        event EventHandler DataContextChanged;
        void DelayBind(Action action);
        void RegisterBinding(object target, IMvxUpdateableBinding binding);
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<KeyValuePair<object, IMvxUpdateableBinding>> _bindings = new List<KeyValuePair<object, IMvxUpdateableBinding>>();
        private readonly List<Action> _delayedActions = new List<Action>();
        private object _dataContext;

        public MvxBindingContext()
        {
        }

        public MvxBindingContext(object dataContext)
        {
            _dataContext = dataContext;
        }

        public event EventHandler DataContextChanged;

        /// <summary>Setting it passes it to every binding, then runs the delayed actions once (when not null).</summary>
        public object DataContext
        {
            get { return _dataContext; }
            set
            {
                if (ReferenceEquals(_dataContext, value))
                    return;
                _dataContext = value;
                foreach (var binding in new List<KeyValuePair<object, IMvxUpdateableBinding>>(_bindings))
                    binding.Value.DataContext = value;
                if (value != null)
                    RunDelayedActions();
                var handler = DataContextChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Runs at once when the data context is already there, else when it is set.</summary>
        public void DelayBind(Action action)
        {
            _delayedActions.Add(action);
            if (_dataContext != null)
                RunDelayedActions();
        }

        private void RunDelayedActions()
        {
            var actions = new List<Action>(_delayedActions);
            _delayedActions.Clear();
            foreach (var action in actions)
                action();
        }

        public void RegisterBinding(object target, IMvxUpdateableBinding binding)
        {
            _bindings.Add(new KeyValuePair<object, IMvxUpdateableBinding>(target, binding));
            binding.DataContext = _dataContext;
        }

        public void ClearAllBindings()
        {
            foreach (var binding in _bindings)
                binding.Value.Dispose();
            _bindings.Clear();
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>(this TOwner owner)
            where TOwner : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TOwner, TSource>(owner);
        }

        // Preferred where a parameterless anonymous method (delegate { .. }) fits both overloads.
        [OverloadResolutionPriority(1)]
        public static void DelayBind(this IMvxBindingContextOwner owner, Action action)
        {
            owner.BindingContext.DelayBind(action);
        }

        /// <summary>As DelayBind(Action), the action getting the data context that has arrived.</summary>
        public static void DelayBind(this IMvxBindingContextOwner owner, Action<object> action)
        {
            var context = owner.BindingContext;
            context.DelayBind(() => action(context.DataContext));
        }

        public static void ClearAllBindings(this IMvxBindingContextOwner owner)
        {
            owner.BindingContext.ClearAllBindings();
        }
    }
}
