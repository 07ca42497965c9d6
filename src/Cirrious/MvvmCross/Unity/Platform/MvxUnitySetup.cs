using System;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Binding.Unity;
using Cirrious.MvvmCross.Platform;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Unity.Views.Presenters;
using Cirrious.MvvmCross.Views;
using EvdaFen.Threading;

namespace Cirrious.MvvmCross.Unity.Platform
{
    /// <summary>
    /// The engine port's setup: views are made by MvxUnityViewsContainer and shown by the
    /// presenter the app creates, on the main thread; the binding registry gets the engine's
    /// target bindings and then the app's (FillTargetFactories, FillBindingNames).
    /// </summary>
    public abstract class MvxUnitySetup : MvxSetup
    {
        private readonly IMvxApplicationDelegate _applicationDelegate;
        private IMvxUnityViewPresenter _presenter;

        protected MvxUnitySetup(IMvxApplicationDelegate applicationDelegate)
        {
            _applicationDelegate = applicationDelegate;
        }

        protected IMvxApplicationDelegate ApplicationDelegate
        {
            get { return _applicationDelegate; }
        }

        protected IMvxUnityViewPresenter Presenter
        {
            get
            {
                if (_presenter == null)
                    _presenter = CreatePresenter();
                return _presenter;
            }
        }

        protected abstract IMvxUnityViewPresenter CreatePresenter();

        protected override void InitializePlatformServices()
        {
            base.InitializePlatformServices();
            Mvx.RegisterSingleton<IMvxUnityViewPresenter>(Presenter);
            var modalHost = Presenter as IMvxUnityModalHost;
            if (modalHost != null)
                Mvx.RegisterSingleton<IMvxUnityModalHost>(modalHost);
        }

        protected override IMvxViewsContainer CreateViewsContainer()
        {
            var container = new MvxUnityViewsContainer();
            Mvx.RegisterSingleton<IMvxUnityViewCreator>(container);
            Mvx.RegisterSingleton<IMvxCurrentRequest>(container);
            return container;
        }

        protected override IMvxViewDispatcher CreateViewDispatcher()
        {
            return new MvxUnityViewDispatcher(RunOnMainThread, Presenter);
        }

        /// <summary>
        /// Through the game's main-thread queue when it runs, else at once.
        /// </summary>
        private static void RunOnMainThread(Action action)
        {
            if (UIThreadDispatcher.Instantiated)
                UIThreadDispatcher.Instance.InvokeOrEnqueueOnMainThread(action);
            else
                action();
        }

        protected override void InitializeLastChance()
        {
            new MvxUnityBindingBuilder(FillTargetFactories, FillBindingNames).DoRegistration();
            base.InitializeLastChance();
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }

        protected virtual void FillBindingNames(IMvxBindingNameRegistry registry)
        {
        }
    }
}
