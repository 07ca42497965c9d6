// Stand-in for MvvmCross's fluent bindings (Cirrious.MvvmCross.Binding.BindingContext):
// set.Bind(target).For(..).To(..).WithConversion(..), then Apply() makes the bindings on the owner's context.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Bindings;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;

namespace Cirrious.MvvmCross.Binding.BindingContext
{
    public abstract class MvxBaseFluentBindingDescription
    {
        protected MvxBaseFluentBindingDescription(object target)
        {
            Target = target;
            Description = new MvxBindingDescription { Mode = MvxBindingMode.Default };
        }

        internal object Target { get; private set; }
        internal MvxBindingDescription Description { get; private set; }
        internal bool Refused { get; set; }

        /// <summary>
        /// Makes the binding and registers it with the context; the target name defaults to the name
        /// registered for the target's type.
        /// </summary>
        internal void Apply(IMvxBindingContext context)
        {
            if (Refused)
                return;
            var targetName = Description.TargetName;
            if (string.IsNullOrEmpty(targetName))
            {
                IMvxBindingNameLookup names;
                if (Mvx.TryResolve(out names))
                    targetName = names.DefaultFor(Target.GetType());
            }
            if (string.IsNullOrEmpty(targetName))
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "No target name for {0} (bound to '{1}')", Target.GetType().Name, Description.SourcePath);
                return;
            }
            IMvxTargetBindingFactoryRegistry registry;
            if (!Mvx.TryResolve(out registry))
                registry = new MvxTargetBindingFactoryRegistry();
            IMvxTargetBinding targetBinding;
            if (!registry.TryCreateBinding(Target, targetName, out targetBinding))
                return;
            context.RegisterBinding(Target, new MvxFullBinding(targetBinding, Description));
        }
    }

    /// <summary>The set a description came from, so that a chain can go on with the next Bind or end with Apply.</summary>
    internal interface IMvxFluentBindingSet<TSource>
    {
        MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target) where TTarget : class;
        void Apply();
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : MvxBaseFluentBindingDescription where TTarget : class
    {
        private readonly IMvxFluentBindingSet<TSource> _set;

        public MvxFluentBindingDescription(TTarget target)
            : base(target)
        {
        }

        internal MvxFluentBindingDescription(TTarget target, IMvxFluentBindingSet<TSource> set)
            : base(target)
        {
            _set = set;
        }

        /// <summary>Goes on with the set this description came from.</summary>
        public MvxFluentBindingDescription<TNextTarget, TSource> Bind<TNextTarget>(TNextTarget target) where TNextTarget : class
        {
            return _set.Bind(target);
        }

        /// <summary>Applies the set this description came from.</summary>
        public void Apply()
        {
            _set.Apply();
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPropertyName)
        {
            Description.TargetName = targetPropertyName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
        {
            Description.TargetName = MvxPropertyNameExtensions.GetPropertyPathFromExpression(targetProperty);
            return this;
        }

        /// <summary>
        /// A dotted property path on the source, or Format('text {0} {1}', PathA, PathB); any other
        /// expression is refused.
        /// </summary>
        public MvxFluentBindingDescription<TTarget, TSource> To(string sourcePropertyPath)
        {
            const string path = @"[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)*";
            var text = (sourcePropertyPath ?? string.Empty).Trim();
            var format = Regex.Match(text, @"^Format\(\s*'((?:[^']|'')*)'\s*((?:,\s*" + path + @"\s*)*)\)$");
            if (format.Success)
            {
                Description.SourceFormat = format.Groups[1].Value.Replace("''", "'");
                Description.SourceFormatPaths = format.Groups[2].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Trim()).ToArray();
                Description.SourcePath = null;
                return this;
            }
            // In this stub, paths with indexers, converter calls and other binding-language
            // expressions are refused, and that binding is never made; MvvmCross parses and binds
            // them.
            if (text.Length > 0 && text != "." && !Regex.IsMatch(text, "^" + path + "$"))
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Binding expression not supported: {0}", sourcePropertyPath);
                Refused = true;
            }
            Description.SourcePath = text;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            Description.SourcePath = MvxPropertyNameExtensions.GetPropertyPathFromExpression(sourceProperty);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(IMvxValueConverter converter, object converterParameter = null)
        {
            Description.Converter = converter;
            Description.ConverterParameter = converterParameter;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithFallback(object fallback)
        {
            Description.FallbackValue = fallback;
            Description.HasFallbackValue = true;
            return this;
        }

        /// <summary>The bound command runs with this parameter.</summary>
        public MvxFluentBindingDescription<TTarget, TSource> CommandParameter(object parameter)
        {
            return WithConversion(new MvxCommandParameterValueConverter(), parameter);
        }

        /// <summary>
        /// Mode is private in this stub and there is no OneWayToSource(), unlike MvvmCross, where
        /// Mode(...) is public and OneWayToSource() exists.
        /// </summary>
        private MvxFluentBindingDescription<TTarget, TSource> Mode(MvxBindingMode mode)
        {
            Description.Mode = mode;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay() { return Mode(MvxBindingMode.OneWay); }
        public MvxFluentBindingDescription<TTarget, TSource> TwoWay() { return Mode(MvxBindingMode.TwoWay); }
        public MvxFluentBindingDescription<TTarget, TSource> OneTime() { return Mode(MvxBindingMode.OneTime); }
    }

    public class MvxFluentBindingDescriptionSet<TOwner, TSource> : IMvxFluentBindingSet<TSource> where TOwner : class, IMvxBindingContextOwner
    {
        private readonly TOwner _owner;
        private readonly List<MvxBaseFluentBindingDescription> _descriptions = new List<MvxBaseFluentBindingDescription>();

        public MvxFluentBindingDescriptionSet(TOwner owner)
        {
            _owner = owner;
        }

        public MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target) where TTarget : class
        {
            var description = new MvxFluentBindingDescription<TTarget, TSource>(target, this);
            _descriptions.Add(description);
            return description;
        }

        /// <summary>Makes every binding described so far on the owner's binding context (one without a target is skipped).</summary>
        public void Apply()
        {
            var context = _owner.BindingContext;
            if (context == null)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "{0} has no binding context: bindings not applied", _owner.GetType().Name);
                return;
            }
            foreach (var description in _descriptions)
            {
                if (description.Target == null)
                {
                    MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Binding to '{0}' on {1} has a null target", description.Description.SourcePath, _owner.GetType().Name);
                    continue;
                }
                description.Apply(context);
            }
            _descriptions.Clear();
        }
    }

    /// <summary>Wraps a bound command so that it runs with the binding's parameter.</summary>
    internal class MvxCommandParameterValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var command = value as ICommand;
            return command == null ? value : new MvxWrappingCommand(command, parameter);
        }

        private class MvxWrappingCommand : ICommand
        {
            private readonly ICommand _wrapped;
            private readonly object _parameter;

            public MvxWrappingCommand(ICommand wrapped, object parameter)
            {
                _wrapped = wrapped;
                _parameter = parameter;
            }

            public event EventHandler CanExecuteChanged
            {
                add { _wrapped.CanExecuteChanged += value; }
                remove { _wrapped.CanExecuteChanged -= value; }
            }

            public bool CanExecute(object parameter) { return _wrapped.CanExecute(_parameter); }
            public void Execute(object parameter) { _wrapped.Execute(_parameter); }
        }
    }
}
