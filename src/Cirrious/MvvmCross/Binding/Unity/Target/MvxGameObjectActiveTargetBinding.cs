/*
 * Shows or hides a GameObject from a bound boolean, calling SetActive only when the requested
 * state differs from the object's own activeSelf flag.
 */
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using UnityEngine;
namespace Cirrious.MvvmCross.Binding.Unity.Target
{
    public class MvxGameObjectActiveTargetBinding : MvxConvertingTargetBinding
    {
        public MvxGameObjectActiveTargetBinding(GameObject target) : base(target)
        {
			if (target == null)
			{
				MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error - GameObject is null in MvxGameObjectActiveTargetBinding");
			}
        }

        protected GameObject View
        {
            get { return Target as GameObject; }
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
        /// The value is unboxed directly, so it must arrive as a bool. For example, true on an
        /// inactive object calls SetActive(true), while true on an active one does nothing.
        /// </summary>
        protected override void SetValueImpl(object target, object value)
        {
			var go = (GameObject)target;
			if (go == null)
			{
				return;
			}
			
			var newValue = (bool)value;
			
			if (go.activeSelf != newValue)
			{
				go.SetActive(newValue);
			}
        }
	}
}
