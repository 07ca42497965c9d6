// Stand-in for MvvmCross's setup base (Cirrious.MvvmCross.Platform): the start-up order that a platform
// setup fills in (IoC, first chance, tracing, plugins, app, views, dispatcher, view model loader, last chance).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.CrossCore.IoC;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Platform
{
    public abstract class MvxSetup
    {
        public enum MvxSetupState
        {
            Uninitialized,
            InitializingPrimary,
            InitializedPrimary,
            InitializingSecondary,
            Initialized
        }

        public MvxSetupState State { get; private set; }

        public virtual void Initialize()
        {
            InitializePrimary();
            InitializeSecondary();
        }

        public virtual void InitializePrimary()
        {
            // This stub throws InvalidOperationException here, where MvvmCross's setup throws an
            // MvxException if primary start-up has already begun.
            if (State != MvxSetupState.Uninitialized)
                throw new InvalidOperationException("Setup already started: " + State);
            State = MvxSetupState.InitializingPrimary;
            InitializeIoC();
            InitializeFirstChance();
            InitializeDebugServices();
            InitializePlatformServices();
            State = MvxSetupState.InitializedPrimary;
        }

        public virtual void InitializeSecondary()
        {
            // As in the primary check, this stub throws InvalidOperationException, where
            // MvvmCross's setup throws an MvxException if secondary start-up is attempted in any
            // state but InitializedPrimary.
            if (State != MvxSetupState.InitializedPrimary)
                throw new InvalidOperationException("Primary setup not done: " + State);
            State = MvxSetupState.InitializingSecondary;
            var pluginManager = InitializePluginFramework();
            InitializeApp(pluginManager);
            InitializeViewsContainer();
            InitializeViewDispatcher();
            InitializeViewModelFramework();
            InitializeViewLookup();
            InitializeLastChance();
            State = MvxSetupState.Initialized;
        }

        protected virtual void InitializeIoC()
        {
            var provider = MvxSimpleIoCContainer.Initialize();
            Mvx.RegisterSingleton(provider);
        }

        protected virtual void InitializeFirstChance()
        {
        }

        protected virtual void InitializeDebugServices()
        {
            var trace = CreateDebugTrace();
            if (trace == null)
                return;
            MvxTrace.Output = trace;
            Mvx.RegisterSingleton(trace);
        }

        /// <summary>Null keeps tracing on the console.</summary>
        protected virtual IMvxTrace CreateDebugTrace()
        {
            return null;
        }

        protected virtual void InitializePlatformServices()
        {
        }

        /// <summary>Registers the plugin loaders, then loads each of them.</summary>
        protected virtual IMvxPluginManager InitializePluginFramework()
        {
            var registry = new MvxLoaderPluginRegistry();
            AddPluginsLoaders(registry);
            var pluginManager = new MvxPluginManager(registry);
            Mvx.RegisterSingleton<IMvxPluginManager>(pluginManager);
            LoadPlugins(pluginManager);
            return pluginManager;
        }

        /// <summary>The messenger plugin is registered here.</summary>
        protected virtual void AddPluginsLoaders(MvxLoaderPluginRegistry registry)
        {
            registry.Register<Cirrious.MvvmCross.Plugins.Messenger.PluginLoader>();
        }

        protected virtual void LoadPlugins(IMvxPluginManager pluginManager)
        {
            foreach (var loaderType in pluginManager.RegisteredLoaders.ToList())
                pluginManager.EnsurePluginLoaded(loaderType);
        }

        protected virtual void InitializeApp(IMvxPluginManager pluginManager)
        {
            var app = CreateApp();
            Mvx.RegisterSingleton(app);
            app.LoadPlugins(pluginManager);
            app.Initialize();
        }

        protected abstract IMvxApplication CreateApp();

        protected virtual void InitializeViewsContainer()
        {
            Mvx.RegisterSingleton(CreateViewsContainer());
        }

        protected abstract IMvxViewsContainer CreateViewsContainer();

        protected virtual void InitializeViewDispatcher()
        {
            var dispatcher = CreateViewDispatcher();
            Mvx.RegisterSingleton(dispatcher);
            Mvx.RegisterSingleton<Cirrious.CrossCore.Core.IMvxMainThreadDispatcher>(dispatcher);
        }

        protected abstract IMvxViewDispatcher CreateViewDispatcher();

        protected virtual void InitializeViewModelFramework()
        {
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
        }

        protected virtual void InitializeViewLookup()
        {
            var container = Mvx.Resolve<IMvxViewsContainer>();
            container.AddAll(FindViewModelViewLookup(GetViewAssemblies()));
        }

        protected virtual Assembly[] GetViewAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        /// <summary>
        /// Each concrete IMvxView type is paired with its view model type: the type of a public
        /// ViewModel property that is a concrete view model, else the view model named like the view
        /// ("XView" shows "XViewModel"). Where several views show one view model, the one named after
        /// it wins.
        /// </summary>
        protected virtual IDictionary<Type, Type> FindViewModelViewLookup(IEnumerable<Assembly> assemblies)
        {
            var lookup = new Dictionary<Type, Type>();
            var types = assemblies.SelectMany(SafeGetTypes).ToList();
            var viewModelsByName = new Dictionary<string, Type>();
            foreach (var type in types.Where(t => !t.IsAbstract && typeof(IMvxViewModel).IsAssignableFrom(t)))
                viewModelsByName[type.Name] = type;

            foreach (var viewType in types.Where(t => !t.IsAbstract && !t.IsInterface && typeof(IMvxView).IsAssignableFrom(t)))
            {
                Type viewModelType = null;
                for (var type = viewType; type != null && viewModelType == null; type = type.BaseType)
                {
                    var property = type.GetProperty("ViewModel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (property != null && !property.PropertyType.IsAbstract && !property.PropertyType.IsInterface
                        && typeof(IMvxViewModel).IsAssignableFrom(property.PropertyType))
                        viewModelType = property.PropertyType;
                }
                if (viewModelType == null && viewType.Name.EndsWith("View"))
                    viewModelsByName.TryGetValue(viewType.Name + "Model", out viewModelType);
                if (viewModelType == null)
                    continue;
                Type existing;
                var conventional = viewType.Name + "Model" == viewModelType.Name;
                if (!lookup.TryGetValue(viewModelType, out existing) || (conventional && existing.Name + "Model" != viewModelType.Name))
                    lookup[viewModelType] = viewType;
            }
            return lookup;
        }

        private static IEnumerable<Type> SafeGetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null);
            }
        }

        protected virtual void InitializeLastChance()
        {
        }
    }
}
