/*
 * One-way MvvmCross target binding that pushes a bound Color into a UIButton and then makes the
 * button redraw. A null button only logs a traced error in the constructor, and SetValueImpl then
 * returns without writing anything.
 */
using System;
using UnityEngine;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Bindings.Target;


public class UIButtonColorTargetBinding : MvxConvertingTargetBinding
{
    public UIButtonColorTargetBinding(UIButton target)
        : base(target)
    {
        if (target == null)
        {
            MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error - UIButton is null in " + GetType().Name);
        }
    }
    
    protected UIButton View
    {
        get { return Target as UIButton;  }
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
        UIButton button = (UIButton)target;

        if (button == null)
            return;

        // The default, pressed and hover states all get the same colour, so the button shows no
        // tint change on press or hover.
        button.defaultColor = (Color)value;
        button.pressed = (Color)value;
        button.hover = (Color)value;

        button.UpdateColor(true);
    }

}
