using System;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EvdaFen.MvvmCross.Unity.Platform
{
    /// <summary>
    /// The user-interaction plugin on the engine: an alert is shown in a copy of the game's alert
    /// view (its prefab under Views/UI, named after the view type) under the UI root, and is open
    /// until that view closes.
    /// </summary>
    public class MvxUnityUserInteraction : IMvxUserInteraction
    {
        private int _openAlerts;

        public bool IsAlertExist
        {
            get { return _openAlerts > 0; }
        }

        public void ShowAlert<TView>(Alert alert, Action<Alert> onClose)
        {
            var prefab = (Component)Resources.Load("Views/UI/" + typeof(TView).Name, typeof(TView));
            var view = (AlertView)Object.Instantiate(prefab.gameObject).GetComponent(typeof(TView));
            var uiRoot = GameObject.Find("UI Root");
            if (uiRoot != null)
                view.transform.parent = uiRoot.transform;
            _openAlerts++;
            view.Show(alert, closed =>
            {
                _openAlerts--;
                if (onClose != null)
                    onClose(closed);
            });
        }
    }
}
