// Stand-in for MvvmCross's view model base (Cirrious.MvvmCross.ViewModels): IMvxViewModel, MvxNavigatingObject
// (ShowViewModel, ChangePresentation, Close through the view dispatcher) and MvxViewModel, whose Init
// methods are called with values from the request's parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.ViewModels
{
    public interface IMvxViewModel
    {
        MvxRequestedBy RequestedBy { get; set; }
        void Init(IMvxBundle parameters);
        void ReloadState(IMvxBundle state);
        void Start();
        void SaveState(IMvxBundle state);
    }

    public abstract class MvxNavigatingObject : MvxNotifyPropertyChanged
    {
        /// <summary>The shown view model answers through RequestedBy.CallBack, which runs each callback given (this project's fork).</summary>
        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null, IMvxBundle presentationBundle = null, Action<object> closeCallback = null, Action<object> callbackOnTop = null, Action<object> onClosed = null)
            where TViewModel : IMvxViewModel
        {
            var requestedBy = new MvxRequestedBy { CallBack = closeCallback + callbackOnTop + onClosed };
            return ShowViewModel(typeof(TViewModel), parameterValuesObject, presentationBundle, requestedBy);
        }

        protected bool ShowViewModel<TViewModel>(IMvxBundle parameterBundle, IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null)
            where TViewModel : IMvxViewModel
        {
            return ShowViewModelImpl(typeof(TViewModel), parameterBundle, presentationBundle, requestedBy);
        }

        protected bool ShowViewModel(Type viewModelType, object parameterValuesObject = null, IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null)
        {
            var parameterBundle = parameterValuesObject as IMvxBundle;
            if (parameterBundle == null)
            {
                parameterBundle = new MvxBundle();
                parameterBundle.Write(parameterValuesObject);
            }
            return ShowViewModelImpl(viewModelType, parameterBundle, presentationBundle, requestedBy);
        }

        private bool ShowViewModelImpl(Type viewModelType, IMvxBundle parameterBundle, IMvxBundle presentationBundle, MvxRequestedBy requestedBy)
        {
            Mvx.Trace("Showing ViewModel {0}", viewModelType.Name);
            var request = new MvxViewModelRequest(viewModelType, parameterBundle, presentationBundle, requestedBy);
            IMvxViewDispatcher dispatcher;
            if (!Mvx.TryResolve(out dispatcher))
            {
                Mvx.Warning("No view dispatcher: cannot show {0}", viewModelType.Name);
                return false;
            }
            return dispatcher.ShowViewModel(request);
        }

        protected bool ChangePresentation(MvxPresentationHint hint)
        {
            IMvxViewDispatcher dispatcher;
            if (!Mvx.TryResolve(out dispatcher))
            {
                Mvx.Warning("No view dispatcher: presentation hint {0} dropped", hint.GetType().Name);
                return false;
            }
            return dispatcher.ChangePresentation(hint);
        }

        protected bool Close(IMvxViewModel viewModel)
        {
            return ChangePresentation(new MvxClosePresentationHint(viewModel));
        }
    }

    public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel
    {
        public MvxRequestedBy RequestedBy { get; set; }

        void IMvxViewModel.Init(IMvxBundle parameters)
        {
            InitFromBundle(parameters);
        }

        void IMvxViewModel.ReloadState(IMvxBundle state)
        {
            ReloadFromBundle(state);
        }

        void IMvxViewModel.SaveState(IMvxBundle state)
        {
            SaveStateToBundle(state);
        }

        public virtual void Start()
        {
        }

        /// <summary>Calls every public Init method of the view model with arguments read from the bundle.</summary>
        protected virtual void InitFromBundle(IMvxBundle parameters)
        {
            CallBundleMethods("Init", parameters ?? new MvxBundle());
        }

        protected virtual void ReloadFromBundle(IMvxBundle state)
        {
            CallBundleMethods("ReloadState", state);
        }

        protected virtual void SaveStateToBundle(IMvxBundle bundle)
        {
            foreach (var method in GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                         .Where(m => m.Name == "SaveState" && m.GetParameters().Length == 0 && m.ReturnType != typeof(void)))
            {
                bundle.Write(method.Invoke(this, new object[0]));
            }
        }

        private void CallBundleMethods(string methodName, IMvxBundle bundle)
        {
            if (bundle == null)
                return;
            var methods = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == methodName && !m.IsAbstract && !m.ContainsGenericParameters
                            && !(m.GetParameters().Length == 1 && typeof(IMvxBundle).IsAssignableFrom(m.GetParameters()[0].ParameterType)))
                .ToList();
            foreach (var method in methods)
            {
                var args = bundle.CreateArgumentList(method.GetParameters(), methodName).ToArray();
                try
                {
                    method.Invoke(this, args);
                }
                catch (TargetInvocationException exception)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                }
            }
        }
    }
}
