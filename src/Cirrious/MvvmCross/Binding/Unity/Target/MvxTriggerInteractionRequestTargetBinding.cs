/*
 * Attaches an InteractionRequestTrigger target to whatever IInteractionRequest the view model
 * binds. The trigger is detached when the value becomes null and again on disposal.
 */
using System;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.CrossCore.Platform;
namespace Cirrious.MvvmCross.Binding.Unity.Target
{
    public class MvxTriggerInteractionRequestTargetBinding : MvxTargetBinding
    {
        public MvxTriggerInteractionRequestTargetBinding(object target)
            : base(target)
        {
        }

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.OneWay; }
        }

        public override Type TargetType
        {
            get { return typeof(IInteractionRequest); }
        }

        /// <summary>
        /// Overrides SetValue itself rather than a converting SetValueImpl, so the value is cast as
        /// it is. Target must be an InteractionRequestTrigger, and a non-null value must implement
        /// IInteractionRequest.
        /// </summary>
        public override void SetValue(object value)
        {
            var target = (InteractionRequestTrigger)Target;
            var request = (IInteractionRequest)value;
            if (request == null)
            {
                target.Detach();
            }
            else
            {
                target.Attach(request);
            }
        }

        /// <summary>
        /// Detach is called on dispose even if no request was ever attached.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                var target = (InteractionRequestTrigger)Target;
                target.Detach();
            }

            base.Dispose(isDisposing);
        }
    }
}
