// Stand-in for MvvmCross's Mvx static entry point (Cirrious.CrossCore): IoC shortcuts and logging.
using System;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.IoC;
using Cirrious.CrossCore.Platform;

namespace Cirrious.CrossCore
{
    public static class Mvx
    {
        private static IMvxIoCProvider Provider
        {
            // When no provider is registered, this stub creates one through
            // MvxSimpleIoCContainer.Initialize(); MvvmCross's Mvx uses the registered singleton
            // directly and fails if the container was never set up.
            get { return MvxSingleton<IMvxIoCProvider>.Instance ?? MvxSimpleIoCContainer.Initialize(); }
        }

        public static bool CanResolve<T>() where T : class { return Provider.CanResolve<T>(); }
        public static bool CanResolve(Type type) { return Provider.CanResolve(type); }
        public static T Resolve<T>() where T : class { return Provider.Resolve<T>(); }
        public static object Resolve(Type type) { return Provider.Resolve(type); }
        public static bool TryResolve<T>(out T resolved) where T : class { return Provider.TryResolve(out resolved); }
        public static bool TryResolve(Type type, out object resolved) { return Provider.TryResolve(type, out resolved); }
        public static T GetSingleton<T>() where T : class { return Provider.GetSingleton<T>(); }

        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class { Provider.RegisterSingleton(instance); }
        public static void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class { Provider.RegisterSingleton(constructor); }
        public static void RegisterSingleton(Type type, object instance) { Provider.RegisterSingleton(type, instance); }

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            Provider.RegisterSingleton<TInterface>(() => Provider.IoCConstruct<TType>());
        }

        public static void LazyConstructAndRegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            Provider.RegisterSingleton(constructor);
        }

        public static void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            Provider.RegisterSingleton<TInterface>(Provider.IoCConstruct<TType>());
        }

        public static void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            Provider.RegisterType(typeof(TInterface), typeof(TType));
        }

        public static void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            Provider.RegisterType(constructor);
        }

        public static void RegisterType(Type interfaceType, Type type) { Provider.RegisterType(interfaceType, type); }

        public static T IocConstruct<T>() where T : class { return Provider.IoCConstruct<T>(); }
        public static object IocConstruct(Type type) { return Provider.IoCConstruct(type); }

        public static void Trace(string message, params object[] args) { MvxTrace.Trace(MvxTraceLevel.Diagnostic, message, args); }
        public static void Trace(MvxTraceLevel level, string message, params object[] args) { MvxTrace.Trace(level, message, args); }
        public static void Warning(string message, params object[] args) { MvxTrace.Warning(message, args); }
        public static void Error(string message, params object[] args) { MvxTrace.Error(message, args); }
    }
}
