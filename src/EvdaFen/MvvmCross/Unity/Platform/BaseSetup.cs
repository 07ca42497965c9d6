using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Platform;
using Cirrious.MvvmCross.Unity.Platform;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Unity.Views.Presenters;
using Cirrious.MvvmCross.Views;
using EvdaFen.Threading;

namespace EvdaFen.MvvmCross.Unity.Platform
{
    /// <summary>
    /// The engine's setup: views are made by the unity views container, shown by the presenter
    /// that the game's setup creates, on the main thread through the UI thread dispatcher. Target
    /// bindings are registered last, the game's own after the platform's.
    /// </summary>
    public abstract class BaseSetup : MvxSetup
    {
        private IMvxUnityViewPresenter _presenter;

        protected BaseSetup(IMvxApplicationDelegate applicationDelegate)
        {
            ApplicationDelegate = applicationDelegate;
        }

        protected IMvxApplicationDelegate ApplicationDelegate { get; private set; }

        protected IMvxUnityViewPresenter Presenter
        {
            get { return _presenter ?? (_presenter = CreatePresenter()); }
        }

        protected abstract IMvxUnityViewPresenter CreatePresenter();

        protected override IMvxViewsContainer CreateViewsContainer()
        {
            var container = new MvxUnityViewsContainer();
            Mvx.RegisterSingleton<IMvxUnityViewCreator>(container);
            Mvx.RegisterSingleton<IMvxCurrentRequest>(container);
            return container;
        }

        protected override IMvxViewDispatcher CreateViewDispatcher()
        {
            return new MvxUnityViewDispatcher(action => UIThreadDispatcher.Instance.EnqueueOnMainThread(action), Presenter);
        }

        protected override void InitializeLastChance()
        {
            new MvxUnityBindingBuilder(FillTargetFactories, FillBindingNames).DoRegistration();
            Mvx.RegisterSingleton<Cirrious.MvvmCross.Plugins.UserInteraction.IMvxUserInteraction>(new MvxUnityUserInteraction());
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
