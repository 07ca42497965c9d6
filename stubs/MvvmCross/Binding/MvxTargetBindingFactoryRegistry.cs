// Stand-in for MvvmCross's target binding factory registry (Cirrious.MvvmCross.Binding.Bindings.Target.Construction):
// custom factories by target type and name, property-info binding types, and plain reflection otherwise.
using System;
using System.Collections.Generic;
using System.Reflection;
using Cirrious.CrossCore.Platform;

namespace Cirrious.MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactory
    {
        bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding);
    }

    public interface IMvxTargetBindingFactoryRegistry : IMvxTargetBindingFactory
    {
        /// <summary>Binding "name" on a TTarget (or a subtype) is made by the factory.</summary>
        void RegisterCustomBindingFactory<TTarget>(string name, Func<TTarget, IMvxTargetBinding> factory) where TTarget : class;

        /// <summary>Binding "name" on a targetType (or a subtype) is a bindingType built from (target, PropertyInfo of name).</summary>
        void RegisterPropertyInfoBindingFactory(Type bindingType, Type targetType, string targetName);
    }

    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly Dictionary<KeyValuePair<Type, string>, Func<object, IMvxTargetBinding>> _factories =
            new Dictionary<KeyValuePair<Type, string>, Func<object, IMvxTargetBinding>>();

        public void RegisterCustomBindingFactory<TTarget>(string name, Func<TTarget, IMvxTargetBinding> factory) where TTarget : class
        {
            _factories[Key(typeof(TTarget), name)] = target => factory((TTarget)target);
        }

        public void RegisterPropertyInfoBindingFactory(Type bindingType, Type targetType, string targetName)
        {
            _factories[Key(targetType, targetName)] = target =>
            {
                var property = FindProperty(target.GetType(), targetName);
                if (property == null)
                    return null;
                return (IMvxTargetBinding)Activator.CreateInstance(bindingType, target, property);
            };
        }

        /// <summary>
        /// The factory registered for the nearest type (class chain first, then interfaces); else a
        /// public property (two-way where a "{name}Changed" event exists), else a public field, of that name.
        /// </summary>
        public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
        {
            binding = null;
            if (target == null || string.IsNullOrEmpty(targetName))
                return false;
            var factory = FindFactory(target.GetType(), targetName);
            if (factory != null)
            {
                binding = factory(target);
                return binding != null;
            }
            var property = FindProperty(target.GetType(), targetName);
            if (property != null && property.CanWrite)
            {
                binding = new MvxWithEventPropertyInfoTargetBinding(target, property);
                return true;
            }
            var field = target.GetType().GetField(targetName, BindingFlags.Public | BindingFlags.Instance);
            if (field != null && !field.IsInitOnly)
            {
                binding = new MvxFieldInfoTargetBinding(target, field);
                return true;
            }
            MvxBindingTrace.Trace(MvxTraceLevel.Error, "No binding target '{0}' on {1}", targetName, target.GetType().Name);
            return false;
        }

        private Func<object, IMvxTargetBinding> FindFactory(Type type, string name)
        {
            Func<object, IMvxTargetBinding> factory;
            for (var current = type; current != null; current = current.BaseType)
            {
                if (_factories.TryGetValue(Key(current, name), out factory))
                    return factory;
            }
            foreach (var face in type.GetInterfaces())
            {
                if (_factories.TryGetValue(Key(face, name), out factory))
                    return factory;
            }
            return null;
        }

        /// <summary>The most derived public property of the name (a property hidden with "new" has several).</summary>
        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                var property = current.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property;
            }
            return null;
        }

        private static KeyValuePair<Type, string> Key(Type type, string name)
        {
            return new KeyValuePair<Type, string>(type, name);
        }
    }
}
