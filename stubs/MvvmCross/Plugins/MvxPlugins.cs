// Stand-in for MvvmCross's plugin framework (Cirrious.CrossCore.Plugins): plugin loaders registered by
// name in MvxLoaderPluginRegistry and loaded once each by the plugin manager.
using System;
using System.Collections.Generic;
using Cirrious.CrossCore.Exceptions;

namespace Cirrious.CrossCore.Plugins
{
    public interface IMvxPlugin
    {
        void Load();
    }

    public interface IMvxPluginLoader
    {
        void EnsureLoaded();
    }

    public interface IMvxPluginManager
    {
        void EnsurePluginLoaded<TLoader>() where TLoader : IMvxPluginLoader;
        void EnsurePluginLoaded(Type loaderType);
        IEnumerable<Type> RegisteredLoaders { get; }
    }

    public class MvxLoaderPluginRegistry
    {
        private readonly Dictionary<Type, Func<IMvxPluginLoader>> _loaders = new Dictionary<Type, Func<IMvxPluginLoader>>();

        public void Register<TLoader>() where TLoader : IMvxPluginLoader, new()
        {
            _loaders[typeof(TLoader)] = () => new TLoader();
        }

        public IEnumerable<Type> LoaderTypes
        {
            get { return _loaders.Keys; }
        }

        public bool TryGet(Type loaderType, out Func<IMvxPluginLoader> loader)
        {
            return _loaders.TryGetValue(loaderType, out loader);
        }
    }

    public class MvxPluginManager : IMvxPluginManager
    {
        private readonly MvxLoaderPluginRegistry _registry;
        private readonly HashSet<Type> _loaded = new HashSet<Type>();

        public MvxPluginManager(MvxLoaderPluginRegistry registry)
        {
            _registry = registry;
        }

        public IEnumerable<Type> RegisteredLoaders
        {
            get { return _registry.LoaderTypes; }
        }

        public void EnsurePluginLoaded<TLoader>() where TLoader : IMvxPluginLoader
        {
            EnsurePluginLoaded(typeof(TLoader));
        }

        public void EnsurePluginLoaded(Type loaderType)
        {
            lock (_loaded)
            {
                if (_loaded.Contains(loaderType))
                    return;
                Func<IMvxPluginLoader> loader;
                if (!_registry.TryGet(loaderType, out loader))
                    throw new MvxException("Plugin loader {0} is not registered", loaderType.FullName);
                loader().EnsureLoaded();
                _loaded.Add(loaderType);
            }
        }
    }
}
