// Stand-in for MvvmCross's application and start types (Cirrious.MvvmCross.ViewModels): IMvxApplication,
// MvxApplication with RegisterAppStart, IMvxAppStart and MvxAppStart<T>.
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void LoadPlugins(IMvxPluginManager pluginManager);
        void Initialize();
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void LoadPlugins(IMvxPluginManager pluginManager)
        {
        }

        public virtual void Initialize()
        {
        }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
        }

        protected void RegisterAppStart(IMvxAppStart appStart)
        {
            Mvx.RegisterSingleton(appStart);
        }
    }

    /// <summary>Shows the first view model.</summary>
    public class MvxAppStart<TViewModel> : MvxNavigatingObject, IMvxAppStart where TViewModel : IMvxViewModel
    {
        public void Start(object hint = null)
        {
            // Unlike MvvmCross's own MvxAppStart, which ignores any hint and shows the view model
            // with no parameters, this stub passes the hint on as the view model's parameter
            // values.
            ShowViewModel<TViewModel>(hint);
        }
    }
}
