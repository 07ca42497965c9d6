// Stand-in for MvvmCross's IoC provider contract (Cirrious.CrossCore.IoC).
using System;

namespace Cirrious.CrossCore.IoC
{
    /// <summary>
    /// This stub lacks the CallbackWhenRegistered members of MvvmCross's interface.
    /// </summary>
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);
        T GetSingleton<T>() where T : class;
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
        void RegisterType(Type interfaceType, Type type);
        void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterSingleton(Type type, object instance);
    }
}
