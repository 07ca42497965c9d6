/*
 * Binds a UIInput's text in both directions. SetValueImpl writes the model's string into the
 * input, and after SubscribeToEvents an onChange callback sends the input's current value back
 * through FireValueChanged. Dispose removes that callback only if it was added.
 */
using System.Reflection;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using UnityEngine;
namespace Cirrious.MvvmCross.Binding.Unity.Target
{
    public class MvxUIInputTextTargetBinding : MvxPropertyInfoTargetBinding<UIInput>
    {
        private bool _subscribed;

        public MvxUIInputTextTargetBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo)
        {
        }

        /// <summary>
        /// A null value is cast to a null string and written as it is, while a non-string value
        /// fails the cast.
        /// </summary>
        protected override void SetValueImpl(object target, object value)
        {
			var uiInput = target as UIInput;
			if (uiInput == null)
			{
				return;
			}
			
			uiInput.value = (string)value;
        }

		/// <summary>
		/// Reads UIInput.current, the input raising onChange, rather than View.
		/// </summary>
		private void OnValueChanged()
        {
			var uiInput = View;
			if (uiInput != null)
			{
				FireValueChanged(UIInput.current.value);
			}
        }
		
        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.TwoWay; }
        }

        public override void SubscribeToEvents()
        {
			var uiInput = View;
			if (uiInput == null)
			{
				MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error - UIInput is null in MvxUIInputTextTargetBinding");
				return;
			}
			
			// Set before the callback is added so that Dispose knows to remove it. When View is
			// null, nothing is added and the flag stays false.
			_subscribed = true;
			EventDelegate.Add(uiInput.onChange, OnValueChanged);	
		}

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
				var uiInput = View;
				if (uiInput != null && _subscribed)
				{
					EventDelegate.Remove(uiInput.onChange, OnValueChanged);
					_subscribed = false;
				}
            }

            base.Dispose(isDisposing);
        }
    }
}
