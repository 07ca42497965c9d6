// Stand-in for the UserInteraction plugin as this project's callers use it (Cirrious.MvvmCross.Plugins.UserInteraction):
// IMvxUserInteraction shows an Alert in a view of the given type; the alert model is plain data.
using System;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.UserInteraction
{
    public interface IMvxUserInteraction
    {
        /// <summary>True while an alert is shown.</summary>
        bool IsAlertExist { get; }

        /// <summary>Shows the alert in a TView; onClose gets the alert, with Confirmed set, when it closes.</summary>
        void ShowAlert<TView>(Alert alert, Action<Alert> onClose);
    }

    public enum AlertActionStyle
    {
        Default,
        Cancel
    }

    public class AlertAction
    {
        public string Title { get; set; }
        public AlertActionStyle Style { get; set; }
    }

    public class AlertIcon
    {
        public string SpriteName { get; set; }
        public string Title { get; set; }
    }

    public class Alert
    {
        public Alert()
        {
            AlertActions = new List<AlertAction>();
            AlertIcons = new List<AlertIcon>();
        }

        public string Title { get; set; }
        public string Content { get; set; }
        public bool ShowCloseButton { get; set; }
        public List<AlertAction> AlertActions { get; set; }
        public List<AlertIcon> AlertIcons { get; set; }

        /// <summary>Set by the view when it closes: true when the Default action was taken.</summary>
        public bool Confirmed { get; set; }
    }

    /// <summary>
    /// Shows an alert as a new object holding the view component, through the view's
    /// Show(Alert, Action&lt;Alert&gt;); it counts as shown until the view closes it.
    /// </summary>
    public class MvxUserInteraction : IMvxUserInteraction
    {
        private int _shown;

        public bool IsAlertExist { get { return _shown > 0; } }

        public void ShowAlert<TView>(Alert alert, Action<Alert> onClose)
        {
            var view = new UnityEngine.GameObject(typeof(TView).Name).AddComponent(typeof(TView));
            _shown++;
            Action<Alert> closed = a => { _shown--; if (onClose != null) onClose(a); };
            typeof(TView).GetMethod("Show", new[] { typeof(Alert), typeof(Action<Alert>) }).Invoke(view, new object[] { alert, closed });
        }
    }

    /// <summary>Registers the user interaction as a lazily built singleton.</summary>
    public class PluginLoader : IMvxPluginLoader
    {
        public void EnsureLoaded()
        {
            Mvx.LazyConstructAndRegisterSingleton<IMvxUserInteraction, MvxUserInteraction>();
        }
    }
}
