/*
 * Binds a string from the source to the texture a UITexture shows, one way only. Each new value
 * becomes the file name of the UITextureLoader got from the texture's game object, and the
 * loader's callback puts the loaded texture on the widget.
 */
using System;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using EvdaFen.Loader;

namespace Cirrious.MvvmCross.Binding.EvdaFen.Target
{
    /// <summary>
    /// One-way: the widget shows the texture that the source names, loaded by its UITextureLoader.
    /// </summary>
    public class MvxUITextureMainTextureTargetBinding : MvxConvertingTargetBinding
    {
        public MvxUITextureMainTextureTargetBinding(UITexture target) : base(target)
        {
            // A null target is only traced, not thrown; SetValueImpl then returns early on every
            // value.
            if (target == null)
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error - UITexture is null in MvxUITextureMainTextureTargetBinding");
        }

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.OneWay; }
        }

        public override Type TargetType
        {
            get { return typeof(string); }
        }

        protected override void SetValueImpl(object target, object value)
        {
            var texture = (UITexture)target;
            if (texture == null)
                return;
            var loader = UITextureLoader.Get(texture.gameObject);
            // The callback is assigned, not added, so each new value replaces the one before. It
            // is set before the file name.
            loader.TextureLoaded = tex => texture.mainTexture = tex;
            loader.FileName = (string)value;
        }
    }
}
