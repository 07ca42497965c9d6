/*
 * Attribute that limits a conventional view class to one form factor, checked against the platform
 * properties when the condition is read.
 */
using System;
using Cirrious.MvvmCross.Unity.Platform;
using Cirrious.CrossCore;
using Cirrious.CrossCore.IoC;

namespace Cirrious.MvvmCross.Unity.Views
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxFormFactorSpecificAttribute: MvxConditionalConventionalAttribute
    {
        public MvxFormFactorSpecificAttribute(MvxUnityFormFactor target)
        {
            Target = target;
        }

        public MvxUnityFormFactor Target { get; private set; }

        public override bool IsConditionSatisfied
        {
            get
            {
                // Resolved on every read rather than cached in the constructor.
                var properties = Mvx.Resolve<IMvxUnityPlatformProperties>();
                return properties.FormFactor == Target;
            }
        }
    }
}
