/*
 * Keeps a UIProgressBar's value in step with a float on the model in both directions. SetValueImpl
 * writes the bar, and once SubscribeToEvents has added an onChange callback, changes on the bar go
 * back through FireValueChanged. The _subscribed flag makes Dispose remove the callback only when
 * it was added.
 */
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using UnityEngine;
namespace Cirrious.MvvmCross.Binding.Unity.Target
{
    public class MvxUIProgressBarValueTargetBinding : MvxPropertyInfoTargetBinding<UIProgressBar>
    {
		private bool _subscribed;

        public MvxUIProgressBarValueTargetBinding(object target, PropertyInfo targetPropertyInfo)
            : base(target, targetPropertyInfo)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
			var uiProgressBar = target as UIProgressBar;
			if (uiProgressBar == null)
			{
				return;
			}
			
			// Unboxing requires exactly a boxed float. A boxed double such as 0.5, or a boxed int,
			// is not converted here and fails the cast.
			uiProgressBar.value = (float)value;
        }

		private void OnValueChanged()
        {
			var uiProgressBar = View;
			if (uiProgressBar != null)
			{
				// The value comes from UIProgressBar.current, the bar raising onChange, and is
				// boxed to object for FireValueChanged.
				FireValueChanged((object)UIProgressBar.current.value);
			}
        }
		
        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.TwoWay; }
        }

        public override void SubscribeToEvents()
        {
			var uiProgressBar = View;
			if (uiProgressBar == null)
			{
				MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error - UIProgressBar is null in MvxUIProgressBarValueTargetBinding");
				return;
			}
			
			_subscribed = true;
			EventDelegate.Add(uiProgressBar.onChange, OnValueChanged);	
		}

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
				var uiProgressBar = View;
				if (uiProgressBar != null && _subscribed)
				{
					EventDelegate.Remove(uiProgressBar.onChange, OnValueChanged);
					_subscribed = false;
				}
            }

            base.Dispose(isDisposing);
        }
    }
}
