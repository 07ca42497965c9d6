// Stand-in for MvvmCross's simple IoC container (Cirrious.CrossCore.IoC): singletons, lazy singletons,
// per-resolve types, and construction with constructor arguments resolved from the container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Exceptions;

namespace Cirrious.CrossCore.IoC
{
    public class MvxSimpleIoCContainer : MvxSingleton<IMvxIoCProvider>, IMvxIoCProvider
    {
        private interface IResolver { object Resolve(); }

        private class SingletonResolver : IResolver
        {
            private readonly object _instance;
            public SingletonResolver(object instance) { _instance = instance; }
            public object Resolve() { return _instance; }
        }

        private class LazySingletonResolver : IResolver
        {
            private readonly Func<object> _constructor;
            private object _instance;
            private bool _made;
            public LazySingletonResolver(Func<object> constructor) { _constructor = constructor; }
            public object Resolve()
            {
                lock (this)
                {
                    if (!_made) { _instance = _constructor(); _made = true; }
                    return _instance;
                }
            }
        }

        private class FuncResolver : IResolver
        {
            private readonly Func<object> _constructor;
            public FuncResolver(Func<object> constructor) { _constructor = constructor; }
            public object Resolve() { return _constructor(); }
        }

        private readonly Dictionary<Type, IResolver> _resolvers = new Dictionary<Type, IResolver>();
        private readonly object _lock = new object();

        public static IMvxIoCProvider Initialize()
        {
            return Instance ?? new MvxSimpleIoCContainer();
        }

        public bool CanResolve<T>() where T : class { return CanResolve(typeof(T)); }

        public bool CanResolve(Type type)
        {
            lock (_lock) return _resolvers.ContainsKey(type);
        }

        public T Resolve<T>() where T : class { return (T)Resolve(typeof(T)); }

        public object Resolve(Type type)
        {
            object resolved;
            if (!TryResolve(type, out resolved))
                throw new MvxException("Failed to resolve type {0}", type.FullName);
            return resolved;
        }

        /// <summary>
        /// This stub returns whatever is registered, even a per-resolve type, so each call can
        /// build a new object. MvvmCross's container fails GetSingleton unless the type is
        /// registered as a singleton.
        /// </summary>
        public T GetSingleton<T>() where T : class { return Resolve<T>(); }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            object value;
            var found = TryResolve(typeof(T), out value);
            resolved = value as T;
            return found;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            IResolver resolver;
            lock (_lock)
            {
                if (!_resolvers.TryGetValue(type, out resolver))
                {
                    resolved = null;
                    return false;
                }
            }
            resolved = resolver.Resolve();
            return true;
        }

        public T IoCConstruct<T>() where T : class { return (T)IoCConstruct(typeof(T)); }

        /// <summary>
        /// Uses the public constructor with the most parameters whose parameter types can all be
        /// resolved (a parameter with a default value may stay unresolved).
        /// </summary>
        public object IoCConstruct(Type type)
        {
            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);
            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                var args = new object[parameters.Length];
                var ok = true;
                for (var i = 0; i < parameters.Length && ok; i++)
                {
                    object arg;
                    if (TryResolve(parameters[i].ParameterType, out arg))
                        args[i] = arg;
                    else if (parameters[i].HasDefaultValue)
                        args[i] = parameters[i].DefaultValue;
                    else
                        ok = false;
                }
                if (ok)
                    return constructor.Invoke(args);
            }
            throw new MvxException("Failed to construct {0}: no public constructor whose parameters can all be resolved", type.FullName);
        }

        public void RegisterType(Type interfaceType, Type type)
        {
            Set(interfaceType, new FuncResolver(() => IoCConstruct(type)));
        }

        public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            Set(typeof(TInterface), new FuncResolver(() => constructor()));
        }

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            Set(typeof(TInterface), new SingletonResolver(instance));
        }

        public void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            Set(typeof(TInterface), new LazySingletonResolver(() => constructor()));
        }

        public void RegisterSingleton(Type type, object instance)
        {
            Set(type, new SingletonResolver(instance));
        }

        private void Set(Type type, IResolver resolver)
        {
            lock (_lock) _resolvers[type] = resolver;
        }
    }
}
