/*
 * One-way MvvmCross target binding that writes a bound Color straight onto a UISprite's color,
 * declaring Color as its target type.
 */
using System;
using UnityEngine;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Bindings.Target;


public class UISpriteColorTargetBinding : MvxConvertingTargetBinding
{
    public UISpriteColorTargetBinding(UISprite target)
        : base(target)
    {
        if (target == null)
        {
            MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error - UISprite is null in " + GetType().Name);
        }
    }

    protected UISprite View
    {
        get { return Target as UISprite; }
    }

    public override MvxBindingMode DefaultMode
    {
        get { return MvxBindingMode.OneWay; }
    }

    public override Type TargetType
    {
        get { return typeof(Color); }
    }

    protected override void SetValueImpl(object target, object value)
    {
        UISprite sprite = (UISprite)target;

        // A null sprite is already reported as an error at construction, so here the value is
        // dropped without any further message.
        if (sprite == null)
            return;

        sprite.color = (Color)value;
    }

}
