// Stand-in for the UserInteraction plugin as this project's callers use it (Cirrious.MvvmCross.Plugins.UserInteraction):
// IMvxUserInteraction shows an Alert in a view of the given type; the alert model is plain data.
using System;
using System.Collections.Generic;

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
}
