// Stand-in for MvvmCross's source-to-target binding (Cirrious.MvvmCross.Binding.Bindings): a binding
// description, the source path observer (a dotted property path, each step watched through
// INotifyPropertyChanged) and MvxFullBinding, which moves values both ways through the converter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;

namespace Cirrious.MvvmCross.Binding.Bindings
{
    public interface IMvxUpdateableBinding : IDisposable
    {
        object DataContext { get; set; }
    }

    public class MvxBindingDescription
    {
        public string TargetName { get; set; }
        public string SourcePath { get; set; }
        public IMvxValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object FallbackValue { get; set; }
        public bool HasFallbackValue { get; set; }
        public MvxBindingMode Mode { get; set; }

        /// <summary>For a Format('...', A, B) source: the format and its source paths (SourcePath is then unused).</summary>
        public string SourceFormat { get; set; }
        public string[] SourceFormatPaths { get; set; }
    }

    /// <summary>
    /// Follows "A.B.C" from a root object; a step "A[0]" goes on with the item at that index of A's list. Each
    /// object on the way that raises PropertyChanged is watched for the next step's name (or an empty name); a
    /// change re-follows the path and calls back.
    /// </summary>
    internal sealed class MvxSourcePathObserver : IDisposable
    {
        private readonly object _root;
        private readonly string[] _parts;
        private readonly bool _observe;
        private readonly Action _changed;
        private readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> _subscriptions =
            new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();

        private object _leafOwner;
        private MemberInfo _leafMember;
        private object _value;
        private bool _resolved;

        public MvxSourcePathObserver(object root, string path, bool observe, Action changed)
        {
            _root = root;
            _parts = string.IsNullOrEmpty(path) || path == "." ? new string[0] : path.Split('.');
            _observe = observe;
            _changed = changed;
            Attach();
        }

        public Type ValueType
        {
            get
            {
                var property = _leafMember as PropertyInfo;
                if (property != null)
                    return property.PropertyType;
                var leafField = _leafMember as FieldInfo;
                return leafField != null ? leafField.FieldType : typeof(object);
            }
        }

        public bool TryGetValue(out object value)
        {
            value = _value;
            return _resolved;
        }

        public bool TrySetValue(object value)
        {
            if (_leafOwner == null || _leafMember == null)
                return false;
            var safeValue = MvxValueFitting.MakeSafe(value, ValueType);
            var property = _leafMember as PropertyInfo;
            if (property != null)
            {
                if (!property.CanWrite)
                    return false;
                property.SetValue(_leafOwner, safeValue, null);
            }
            else
            {
                ((FieldInfo)_leafMember).SetValue(_leafOwner, safeValue);
            }
            return true;
        }

        private void Attach()
        {
            Detach();
            _resolved = false;
            _value = null;
            _leafOwner = null;
            _leafMember = null;
            var current = _root;
            if (_parts.Length == 0)
            {
                _value = current;
                _resolved = current != null;
                return;
            }
            for (var i = 0; i < _parts.Length; i++)
            {
                if (current == null)
                    return;
                var name = _parts[i];
                var index = -1;
                var bracket = name.IndexOf('[');
                if (bracket >= 0)
                {
                    // Only integer indices in brackets are read here, and int.Parse throws on
                    // anything else; MvvmCross source paths also accept string keys such as
                    // Dict[key].
                    index = int.Parse(name.Substring(bracket + 1, name.Length - bracket - 2), CultureInfo.InvariantCulture);
                    name = name.Substring(0, bracket);
                }
                var notifier = current as INotifyPropertyChanged;
                if (_observe && notifier != null)
                {
                    PropertyChangedEventHandler handler = (sender, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                            OnSourceChanged();
                    };
                    notifier.PropertyChanged += handler;
                    _subscriptions.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(notifier, handler));
                }
                MemberInfo member = MvxTargetBindingFactoryRegistry.FindProperty(current.GetType(), name);
                if (member == null)
                    member = current.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
                if (member == null)
                {
                    MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Source property '{0}' not found on {1}", name, current.GetType().Name);
                    return;
                }
                object value;
                try
                {
                    value = member is PropertyInfo
                        ? ((PropertyInfo)member).GetValue(current, null)
                        : ((FieldInfo)member).GetValue(current);
                }
                catch (Exception exception)
                {
                    var inner = exception is TargetInvocationException && exception.InnerException != null ? exception.InnerException : exception;
                    MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Source property '{0}' of {1} threw: {2}", name, current.GetType().Name, inner.Message);
                    return;
                }
                if (index >= 0)
                {
                    // Here an indexed step works only on an IList; MvvmCross itself reads the step
                    // through the object's indexer property, so dictionaries and other indexed
                    // types work there too.
                    var list = value as IList;
                    if (list == null || index >= list.Count)
                    {
                        MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Source property '{0}' of {1} has no item {2}", name, current.GetType().Name, index);
                        return;
                    }
                    value = list[index];
                }
                if (i == _parts.Length - 1)
                {
                    // (a list's item is read only: it has no member to set)
                    if (index < 0)
                    {
                        _leafOwner = current;
                        _leafMember = member;
                    }
                    _value = value;
                    _resolved = true;
                    return;
                }
                current = value;
            }
        }

        private void OnSourceChanged()
        {
            Attach();
            _changed();
        }

        private void Detach()
        {
            foreach (var subscription in _subscriptions)
                subscription.Key.PropertyChanged -= subscription.Value;
            _subscriptions.Clear();
        }

        public void Dispose()
        {
            Detach();
        }
    }

    /// <summary>
    /// One view-to-view-model binding. OneWay and TwoWay follow the source; OneTime copies once;
    /// TwoWay and OneWayToSource write the target's own changes back to the source.
    /// </summary>
    public class MvxFullBinding : IMvxUpdateableBinding
    {
        private readonly IMvxTargetBinding _targetBinding;
        private readonly MvxBindingDescription _description;
        private readonly MvxBindingMode _mode;
        private MvxSourcePathObserver _source;
        private List<MvxSourcePathObserver> _formatSources;
        private object _dataContext;
        private bool _updatingSource;
        private bool _updatingTarget;

        public MvxFullBinding(IMvxTargetBinding targetBinding, MvxBindingDescription description)
        {
            _targetBinding = targetBinding;
            _description = description;
            _mode = description.Mode != MvxBindingMode.Default ? description.Mode : targetBinding.DefaultMode;
            if (_mode == MvxBindingMode.Default)
                _mode = MvxBindingMode.OneWay;
            if (_mode == MvxBindingMode.TwoWay || _mode == MvxBindingMode.OneWayToSource)
            {
                _targetBinding.ValueChanged += OnTargetValueChanged;
                _targetBinding.SubscribeToEvents();
            }
        }

        public MvxBindingMode Mode
        {
            get { return _mode; }
        }

        public object DataContext
        {
            get { return _dataContext; }
            set
            {
                _dataContext = value;
                DisposeSources();
                var observe = _mode == MvxBindingMode.OneWay || _mode == MvxBindingMode.TwoWay;
                if (_description.SourceFormat != null)
                {
                    _formatSources = new List<MvxSourcePathObserver>();
                    foreach (var path in _description.SourceFormatPaths)
                        _formatSources.Add(new MvxSourcePathObserver(value, path, observe, UpdateTargetFromSource));
                }
                _source = new MvxSourcePathObserver(value, _description.SourcePath, observe, UpdateTargetFromSource);
                if (_mode != MvxBindingMode.OneWayToSource)
                    UpdateTargetFromSource();
            }
        }

        private void UpdateTargetFromSource()
        {
            if (_updatingSource || _source == null)
                return;
            object value;
            var resolved = TryGetSourceValue(out value);
            if (!resolved && !_description.HasFallbackValue)
                return;
            _updatingTarget = true;
            try
            {
                if (!resolved)
                    value = _description.FallbackValue;
                else if (_description.Converter != null)
                    value = _description.Converter.Convert(value, _targetBinding.TargetType, _description.ConverterParameter, CultureInfo.CurrentCulture);
                _targetBinding.SetValue(value);
            }
            catch (Exception exception)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Binding of '{0}' to {1} failed: {2}", _description.SourcePath, _targetBinding.GetType().Name, exception);
            }
            finally
            {
                _updatingTarget = false;
            }
        }

        /// <summary>The path's value, or for a Format source the formatted text of all its paths (an unresolved one counts as null).</summary>
        private bool TryGetSourceValue(out object value)
        {
            if (_formatSources == null)
                return _source.TryGetValue(out value);
            var values = new object[_formatSources.Count];
            for (var i = 0; i < values.Length; i++)
                _formatSources[i].TryGetValue(out values[i]);
            value = string.Format(CultureInfo.CurrentCulture, _description.SourceFormat, values);
            return true;
        }

        private void DisposeSources()
        {
            if (_source != null)
                _source.Dispose();
            _source = null;
            if (_formatSources != null)
                _formatSources.ForEach(source => source.Dispose());
            _formatSources = null;
        }

        private void OnTargetValueChanged(object sender, MvxTargetChangedEventArgs e)
        {
            if (_updatingTarget || _source == null || _formatSources != null)
                return;
            _updatingSource = true;
            try
            {
                var value = e.Value;
                if (_description.Converter != null)
                    value = _description.Converter.ConvertBack(value, _source.ValueType, _description.ConverterParameter, CultureInfo.CurrentCulture);
                if (!_source.TrySetValue(value))
                    MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Source '{0}' cannot be set", _description.SourcePath);
            }
            catch (Exception exception)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Setting source '{0}' failed: {1}", _description.SourcePath, exception);
            }
            finally
            {
                _updatingSource = false;
            }
        }

        public void Dispose()
        {
            DisposeSources();
            _targetBinding.ValueChanged -= OnTargetValueChanged;
            _targetBinding.Dispose();
        }
    }
}
