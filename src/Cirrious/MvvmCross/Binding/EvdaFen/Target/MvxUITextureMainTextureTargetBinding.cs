using System;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using UnityEngine;

namespace Cirrious.MvvmCross.Binding.EvdaFen.Target
{
    /// <summary>
    /// One-way: the widget's texture follows the source texture.
    /// </summary>
    public class MvxUITextureMainTextureTargetBinding : MvxConvertingTargetBinding
    {
        public MvxUITextureMainTextureTargetBinding(UITexture target) : base(target)
        {
            if (target == null)
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error - UITexture is null in MvxUITextureMainTextureTargetBinding");
        }

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.OneWay; }
        }

        public override Type TargetType
        {
            get { return typeof(Texture); }
        }

        protected override void SetValueImpl(object target, object value)
        {
            var texture = (UITexture)target;
            if (texture == null)
                return;
            texture.mainTexture = (Texture)value;
        }
    }
}
