using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using UnityEngine;
namespace Cirrious.MvvmCross.Binding.Unity.Target
{
    /// <summary>
    /// Two-way binding of UIToggle.value. User changes go back to the source through onChange.
    /// </summary>
    public class MvxUIToggleValueTargetBinding : MvxPropertyInfoTargetBinding<UIToggle>
    {
		private bool _subscribed;
		// The value the toggle last showed, from the source or the user: a start or a set that leaves it
		// there is no change to report.
		private bool _value;

        public MvxUIToggleValueTargetBinding(object target, PropertyInfo targetPropertyInfo)
            : base(target, targetPropertyInfo)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
			var uiToggle = target as UIToggle;
			if (uiToggle == null)
			{
				return;
			}

			_value = (bool)value;
			uiToggle.value = _value;
        }

		private void OnValueChanged()
        {
			var uiToggle = View;
			if (uiToggle != null && uiToggle.value != _value)
			{
				_value = uiToggle.value;
				FireValueChanged((object)uiToggle.value);
			}
        }

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.TwoWay; }
        }

        public override void SubscribeToEvents()
        {
			var uiToggle = View;
			if (uiToggle == null)
			{
				MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error - UIToggle is null in MvxUIToggleValueTargetBinding");
				return;
			}

			_subscribed = true;
			EventDelegate.Add(uiToggle.onChange, OnValueChanged);
		}

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
				var uiToggle = View;
				if (uiToggle != null && _subscribed)
				{
					EventDelegate.Remove(uiToggle.onChange, OnValueChanged);
					_subscribed = false;
				}
            }

            base.Dispose(isDisposing);
        }
    }
}
