/*
 * Routes navigation requests from view models to the Unity view presenter, marshalling each show
 * or presentation change onto the UI thread through the inherited dispatcher.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Cirrious.MvvmCross.Unity.Views.Presenters;

namespace Cirrious.MvvmCross.Unity.Views
{
    public class MvxUnityViewDispatcher
        : MvxUnityUIThreadDispatcher
          , IMvxViewDispatcher
    {
        private readonly IMvxUnityViewPresenter _presenter;

        public MvxUnityViewDispatcher(Action<Action> dispatcher, IMvxUnityViewPresenter presenter) : base(dispatcher)
        {
            _presenter = presenter;
        }

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            // The presenter call is deferred into a closure so it runs on the dispatched thread,
            // not the caller's.
            Action tAction = () => { _presenter.Show(request); };
            return RequestMainThreadAction(tAction);
        }
		
		public bool ChangePresentation(MvxPresentationHint hint)
		{
			return RequestMainThreadAction(() => _presenter.ChangePresentation(hint));
		}
    }
}
