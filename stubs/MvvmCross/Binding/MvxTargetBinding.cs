// Stand-in for MvvmCross's target bindings (Cirrious.MvvmCross.Binding.Bindings.Target): the view side of a
// binding. MvxConvertingTargetBinding makes values fit TargetType before SetValueImpl; the property-info
// bindings set a target property by reflection.
using System;
using System.Globalization;
using System.Reflection;
using Cirrious.CrossCore.Platform;

namespace Cirrious.MvvmCross.Binding.Bindings.Target
{
    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetType { get; }
        MvxBindingMode DefaultMode { get; }
        void SubscribeToEvents();
        void SetValue(object value);
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
    }

    public abstract class MvxTargetBinding : IMvxTargetBinding
    {
        private readonly WeakReference _target;

        protected MvxTargetBinding(object target)
        {
            _target = new WeakReference(target);
        }

        protected object Target
        {
            get { return _target.Target; }
        }

        public abstract Type TargetType { get; }

        public virtual MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.OneWay; }
        }

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public virtual void SubscribeToEvents()
        {
        }

        public abstract void SetValue(object value);

        protected virtual void FireValueChanged(object newValue)
        {
            var handler = ValueChanged;
            if (handler != null)
                handler(this, new MvxTargetChangedEventArgs(newValue));
        }

        /// <summary>
        /// This stub has no finalizer, so Dispose(false) is never called; MvvmCross's base binding
        /// also disposes from its finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }

    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        private bool _isUpdatingTarget;

        protected MvxConvertingTargetBinding(object target)
            : base(target)
        {
        }

        /// <summary>The value is made to fit TargetType first; nothing is set once the target is gone.</summary>
        public override void SetValue(object value)
        {
            var target = Target;
            if (target == null)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Target gone: value not set ({0})", GetType().Name);
                return;
            }
            // The fitting here is fixed and cannot be overridden; MvvmCross's
            // MvxConvertingTargetBinding routes it through a virtual MakeSafeValue and also has
            // ShouldSkipSetValue hooks that this stub lacks.
            var safeValue = MvxValueFitting.MakeSafe(value, TargetType);
            _isUpdatingTarget = true;
            try
            {
                SetValueImpl(target, safeValue);
            }
            finally
            {
                _isUpdatingTarget = false;
            }
        }

        protected abstract void SetValueImpl(object target, object value);

        /// <summary>Changes that the binding's own SetValue caused are not sent back.</summary>
        protected override void FireValueChanged(object newValue)
        {
            if (_isUpdatingTarget)
                return;
            base.FireValueChanged(newValue);
        }
    }

    public class MvxPropertyInfoTargetBinding : MvxConvertingTargetBinding
    {
        private readonly PropertyInfo _targetPropertyInfo;

        public MvxPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo)
            : base(target)
        {
            _targetPropertyInfo = targetPropertyInfo;
        }

        protected PropertyInfo TargetPropertyInfo
        {
            get { return _targetPropertyInfo; }
        }

        public override Type TargetType
        {
            get { return _targetPropertyInfo.PropertyType; }
        }

        protected override void SetValueImpl(object target, object value)
        {
            _targetPropertyInfo.SetValue(target, value, null);
        }
    }

    public class MvxPropertyInfoTargetBinding<T> : MvxPropertyInfoTargetBinding where T : class
    {
        public MvxPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo)
            : base(target, targetPropertyInfo)
        {
        }

        protected T View
        {
            get { return Target as T; }
        }
    }

    /// <summary>
    /// The default binding of a property: where the target also has a public "{Property}Changed"
    /// event (EventHandler-like or Action), it is two-way and sends the property's new value back.
    /// </summary>
    public class MvxWithEventPropertyInfoTargetBinding : MvxPropertyInfoTargetBinding
    {
        private readonly EventInfo _changedEvent;
        private Delegate _handler;

        public MvxWithEventPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo)
            : base(target, targetPropertyInfo)
        {
            _changedEvent = target.GetType().GetEvent(targetPropertyInfo.Name + "Changed", BindingFlags.Public | BindingFlags.Instance);
        }

        public override MvxBindingMode DefaultMode
        {
            get { return _changedEvent != null ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay; }
        }

        public override void SubscribeToEvents()
        {
            var target = Target;
            if (_changedEvent == null || target == null || _handler != null)
                return;
            var handlerType = _changedEvent.EventHandlerType;
            var parameters = handlerType.GetMethod("Invoke").GetParameters();
            var method = parameters.Length == 0 ? "OnChangedAction" : parameters.Length == 2 ? "OnChangedEvent" : null;
            if (method == null)
                return;
            _handler = Delegate.CreateDelegate(handlerType, this, GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance), false);
            if (_handler != null)
                _changedEvent.AddEventHandler(target, _handler);
        }

        private void OnChangedAction()
        {
            var target = Target;
            if (target != null)
                FireValueChanged(TargetPropertyInfo.GetValue(target, null));
        }

        private void OnChangedEvent(object sender, EventArgs e)
        {
            OnChangedAction();
        }

        protected override void Dispose(bool isDisposing)
        {
            var target = Target;
            if (isDisposing && _handler != null && target != null)
                _changedEvent.RemoveEventHandler(target, _handler);
            _handler = null;
            base.Dispose(isDisposing);
        }
    }

    /// <summary>Sets a public field of the target (the default binding of a name that is a field).</summary>
    public class MvxFieldInfoTargetBinding : MvxConvertingTargetBinding
    {
        private readonly FieldInfo _field;

        public MvxFieldInfoTargetBinding(object target, FieldInfo field)
            : base(target)
        {
            _field = field;
        }

        public override Type TargetType
        {
            get { return _field.FieldType; }
        }

        protected override void SetValueImpl(object target, object value)
        {
            _field.SetValue(target, value);
        }
    }

    internal static class MvxValueFitting
    {
        /// <summary>
        /// Null gives the type's default; a value of the type is kept; a string target gets the value's
        /// text, a bool target the value's truth; enums and convertible values are converted; anything
        /// else is passed as is.
        /// </summary>
        public static object MakeSafe(object value, Type targetType)
        {
            if (targetType == null || targetType == typeof(object))
                return value;
            var underlying = Nullable.GetUnderlyingType(targetType);
            if (value == null)
                return targetType.IsValueType && underlying == null ? Activator.CreateInstance(targetType) : null;
            if (targetType.IsInstanceOfType(value))
                return value;
            if (targetType == typeof(string))
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            var type = underlying ?? targetType;
            if (type == typeof(bool))   // a value's truth: a non-empty string, a value type's non-default value, any other object
                return value is string ? ((string)value).Length > 0 : value.GetType().IsValueType ? !value.Equals(Activator.CreateInstance(value.GetType())) : true;
            try
            {
                if (type.IsEnum)
                    return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, value);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                    return Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
            }
            catch (Exception exception)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Cannot convert {0} to {1}: {2}", value, type.Name, exception.Message);
            }
            return value;
        }
    }
}
