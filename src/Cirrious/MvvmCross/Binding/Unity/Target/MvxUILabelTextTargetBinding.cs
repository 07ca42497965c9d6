/*
 * Writes a bound string into a UILabel's text, one way from model to view, and traces an error
 * when built without a label.
 */
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using UnityEngine;
namespace Cirrious.MvvmCross.Binding.Unity.Target
{
    public class MvxUILabelTextTargetBinding : MvxConvertingTargetBinding
    {
        public MvxUILabelTextTargetBinding(UILabel target) : base(target)
        {
			if (target == null)
			{
				MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error - UILabel is null in MvxUILabelTextTargetBinding");
			}
        }

        protected UILabel View
        {
            get { return Target as UILabel; }
        }

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.OneWay; }
        }

        public override Type TargetType
        {
            get { return typeof(string); }
        }

        /// <summary>
        /// The value is cast, not converted, so it must be a string or null. A null label is
        /// skipped.
        /// </summary>
        protected override void SetValueImpl(object target, object value)
        {
			var uiLabel = (UILabel)target;
			if (uiLabel == null)
			{
				return;
			}
			
			uiLabel.text = (string)value;
        }	
	}
}
