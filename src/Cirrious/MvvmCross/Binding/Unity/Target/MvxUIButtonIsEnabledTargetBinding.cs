/*
 * Enables or disables an NGUI-style UIButton from a bound boolean by writing its isEnabled
 * property on every update.
 */
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using UnityEngine;
namespace Cirrious.MvvmCross.Binding.Unity.Target
{
    public class MvxUIButtonIsEnabledTargetBinding : MvxConvertingTargetBinding
    {
        public MvxUIButtonIsEnabledTargetBinding(UIButton target) : base(target)
        {
			if (target == null)
			{
				MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error - UIButton is null in MvxUIButtonIsEnabledTargetBinding");
			}
        }

        protected UIButton View
        {
            get { return Target as UIButton; }
        }

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.OneWay; }
        }

        public override Type TargetType
        {
            get { return typeof(bool); }
        }

        /// <summary>
        /// The current state is not compared first. The value is unboxed directly and must be a
        /// bool, and a null button is skipped.
        /// </summary>
        protected override void SetValueImpl(object target, object value)
        {
			var uiButton = (UIButton)target;
			if (uiButton == null)
			{
				return;
			}
			
			uiButton.isEnabled = (bool)value;
        }	
	}
}
